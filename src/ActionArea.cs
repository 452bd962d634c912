/*
 * Keeps a list of the game objects whose colliders are inside this 2D trigger area, sorted by
 * distance from the area each time one enters, and answers queries for the nearest chest or usable
 * action trigger. The enter and exit callbacks maintain the list, and the query methods walk it
 * from the front, so the first match is the closest one as of the last entry. Activating and
 * deactivating prune destroyed entries, and deactivating also tells every action trigger on the
 * remaining objects to deactivate.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActionArea : MonoBehaviour
{
    public List<GameObject> objectsInsideArea;

    private bool _active;

    private void Start()
    {
        // Start replaces any list assigned in the inspector with an empty one.
        objectsInsideArea = new List<GameObject>();
        _active = false;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // A further enter from an object already in the list adds no duplicate.
        if (objectsInsideArea.Contains(other.gameObject))
            return;

        objectsInsideArea.Add(other.gameObject);

        // Distances are measured only here, at entry time, so entries are not reordered as objects
        // move later. Destroyed objects compare as smaller and gather at the front.
        objectsInsideArea.Sort((a, b) =>
        {
            if (!a)
                return -1;

            if (!b)
                return 1;

            return Vector3.Distance(transform.position, a.transform.position)
                .CompareTo(Vector3.Distance(transform.position, b.transform.position));
        });
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        // Removal is by reference; an object that is not in the list leaves it unchanged.
        objectsInsideArea.Remove(other.gameObject);
    }

    public void ActivateTriggers()
    {
        objectsInsideArea.RemoveAll(x => x == null);

        _active = true;
    }

    public void DeactivateTriggers()
    {
        objectsInsideArea.RemoveAll(x => x == null);

        foreach (GameObject go in objectsInsideArea)
        {
            //instead of asking if it has an object (the component may have been destroyed) we have to check for null ourselves to prevent a missing reference exception
            ActionTrigger[] ats = go.GetComponents<ActionTrigger>();
            foreach (ActionTrigger at in ats)
            {
                if (at)
                    at.DeactivateWithCollider();
            }
        }

        _active = false;
    }

    public GameObject GetFirstChest()
    {
        foreach (GameObject go in objectsInsideArea)
        {
            // Destroyed entries left in the list are skipped.
            if (go != null && go.CompareTag("Chest"))
            {
                return go;
            }
        }

        return null;
    }

    public ActionTrigger GetFirstActionTrigger()
    {
        // Unlike the typed lookups below, this one first drops destroyed and hierarchy-inactive
        // objects, then returns the first unblocked trigger of any type.
        objectsInsideArea.RemoveAll(x => x == null || !x.activeInHierarchy);

        foreach (GameObject go in objectsInsideArea)
        {
            if (go != null)
            {
                ActionTrigger[] triggers = go.GetComponents<ActionTrigger>();
                foreach (ActionTrigger trigger in triggers)
                {
                    if (!trigger.IsBlocked)
                    {
                        return trigger;
                    }
                }
            }
        }

        return null;
    }

    public ActionTrigger GetFirstInstantActionTrigger()
    {
        foreach (GameObject go in objectsInsideArea)
        {
            if (go != null && go.GetComponent<ActionTrigger>() != null)
            {
                ActionTrigger[] triggers = go.GetComponents<ActionTrigger>();
                foreach (ActionTrigger trigger in triggers)
                {
                    // A blocked trigger is skipped in favour of later components on the same
                    // object or objects farther down the list.
                    if (trigger.type == ActionTrigger.ActionTriggerType.instantActionTrigger && !trigger.IsBlocked)
                    {
                        return trigger;
                    }
                }
            }
        }

        return null;
    }

    public ActionTrigger GetFirstLongPressActionTrigger()
    {
        foreach (GameObject go in objectsInsideArea)
        {
            if (go != null && go.GetComponent<ActionTrigger>() != null)
            {
                ActionTrigger[] triggers = go.GetComponents<ActionTrigger>();
                foreach (ActionTrigger trigger in triggers)
                {
                    if (trigger.type == ActionTrigger.ActionTriggerType.longPressedActionTrigger && !trigger.IsBlocked)
                    {
                        return trigger;
                    }
                }
            }
        }

        return null;
    }
}
