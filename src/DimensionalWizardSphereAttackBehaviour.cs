/*
 * Runs a two-sphere attack: it launches a green and a red sphere from their own spawn points and
 * ends the attack once both have returned. Init stores the owner and the bounce counts once.
 * StartAttack then spawns both spheres and registers this component's return methods as their
 * destroy callbacks. Each return clears that sphere's launched flag and destroys its instance, and
 * the second return while the attack is active calls EndAttack, which notifies the owner.
 */
using DG.Tweening;
using UnityEngine;

public class DimensionalWizardSphereAttackBehaviour : MonoBehaviour
{
    public GameObject greenSheperePrefab;
    public GameObject redSheperePrefab;

    public Transform greenShpereSpawnTransform;
    public Transform redShpereSpawnTransform;

    private DimensionalWizardBehaviour enemyOwner;

    private bool isInitialized = false;
    private bool sphereAttack = false;

    private bool greenSphereLaunched = false;
    private bool redSphereLaunched = false;

    private GameObject greenSphereCasted;
    private GameObject redSphereCasted;

    /// <summary>
    /// Inspector defaults; Init replaces both with the values passed in.
    /// </summary>
    public int greenSphereBounceNum = 3;
    public int redSphereBounceNum = 3;

    DimensionalWizardSphereBehaviour greenSphere = null;
    DimensionalWizardSphereBehaviour redSphere = null;

    public void Init
    (
        DimensionalWizardBehaviour owner,
        int greenSphereBounceNum,
        int redSphereBounceNum
    )
    {
        if (!isInitialized)
        {
            enemyOwner = owner;
            greenSphereLaunched = false;
            redSphereLaunched = false;
            this.greenSphereBounceNum = greenSphereBounceNum;
            this.redSphereBounceNum = redSphereBounceNum;
            isInitialized = true;            
        }
    }

    public void SpawnShperes()
    {
        // Each sphere is instantiated under the current room, then moved to its own spawn
        // transform with rotation and scale reset.
        greenSphereCasted = Instantiate(greenSheperePrefab, DungeonManager.Instance.currentDungeonRoom.transform, true);
        greenSphereCasted.transform.position = greenShpereSpawnTransform.position;
        greenSphereCasted.transform.rotation = Quaternion.identity;
        greenSphereCasted.transform.localScale = Vector3.one;
        var greenSphereBehaviour = greenSphereCasted.GetComponentInChildren<DimensionalWizardSphereBehaviour>();

        greenSphereBehaviour.Init(enemyOwner, greenSphereBounceNum);
        // The sphere calls this instead of destroying itself, so the launched flag is cleared
        // before the object is removed.
        greenSphereBehaviour.onShouldBeDestroyed = ReturnGreenSphere;
        greenSphere = greenSphereBehaviour;
        greenSphereBehaviour.StartMove();
        
        greenSphereLaunched = true;

        redSphereCasted = Instantiate(redSheperePrefab, DungeonManager.Instance.currentDungeonRoom.transform, true);
        redSphereCasted.transform.SetParent(DungeonManager.Instance.currentDungeonRoom.transform);
        redSphereCasted.transform.position = redShpereSpawnTransform.position;
        redSphereCasted.transform.rotation = Quaternion.identity;
        redSphereCasted.transform.localScale = Vector3.one;
        var redSphereBehaviour = redSphereCasted.GetComponentInChildren<DimensionalWizardSphereBehaviour>();
        redSphereBehaviour.Init(enemyOwner, redSphereBounceNum);
        redSphereBehaviour.onShouldBeDestroyed = ReturnRedSphere;
        redSphere = redSphereBehaviour;
        redSphereBehaviour.StartMove();
        
        redSphereLaunched = true;

    }
    public void StartAttack()
    {
        if(isInitialized)
        {
            sphereAttack = true;

            SpawnShperes();
        }
        else
        {
            Debug.LogError("Dimensional Wizard - Sphere attack is not Initialized");
        }
    }

    public void ReturnGreenSphere(GameObject go)
    {
        Debug.Log("Return GREEN Sphere. Red sphere is launched? " + redSphereLaunched);
        greenSphereLaunched = false;

        // The attack ends only if the other sphere has already returned and the attack is still
        // active, so the owner is notified once per attack.
        if(!redSphereLaunched && sphereAttack)
        {
            EndAttack();
        }
        // Destroys the root instance kept at spawn, which contains the child carrying the sphere
        // behaviour.
        Destroy(greenSphereCasted);
    }

    public void ReturnRedSphere(GameObject go)
    {
        Debug.Log("Return RED Sphere. Green sphere is launched? " + greenSphereLaunched);
        redSphereLaunched = false;

        if (!greenSphereLaunched && sphereAttack)
        {
            EndAttack();
        }

        Destroy(redSphereCasted);
    }

    public void EndAttack()
    {
        sphereAttack = false;
        enemyOwner.EndAttacks();
    }

    public void CancelAttack()
    {
        // Removes both sphere instances outright, then ends the attack, which tells the owner that
        // attacks are over.
        Destroy(greenSphereCasted);
        Destroy(redSphereCasted);
        EndAttack();
    }
}
