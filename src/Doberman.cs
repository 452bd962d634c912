/*
 * Drives a town dog that exists only once the Alpine culture is defeated, wandering in random
 * straight-line moves and barking when interacted with. Movement is a self-rescheduling Invoke
 * chain: TakeAMovement picks a destination, tweens there and schedules itself again, while
 * OnWillInteract interrupts it. LookToDirection maps the move vector onto four animator direction
 * flags, and the IActionable members expose a talk action.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using EvsaLin.Languages.I2;
using UnityEngine;

public class Doberman : MonoBehaviour, IActionable
{
    Animator animator;
    Vector3 direction;
    private void Start()
    {
        // Mathf.Pow(2, culture) gives the same bit as 1 << culture. If that bit is clear, the dog
        // removes itself.
        if ((GameManager.Instance.currentGameSlot.culturesDefeated & (int)Mathf.Pow(2, (int)ItemMaster.Culture.Alpine)) > 0)
        {
            animator = GetComponent<Animator>();
            Invoke("TakeAMovement", 0.5f);
        }
        else
        {
            GameObject.Destroy(this.gameObject);
        }
    }

    private void TakeAMovement()
    {
        // Stops the current move tween and any pending call, so only one movement is ever
        // scheduled.
        transform.DOKill();

        CancelInvoke("TakeAMovement");
        float speed = 20;
        float doberOffset = 32;
        // insideUnitCircle is not normalized, so the unobstructed target lies up to 100 units
        // away.
        Vector3 dir = UnityEngine.Random.insideUnitCircle;
        var layerMask = 1 << LayerMask.NameToLayer("LevelBoundary") | 1 << LayerMask.NameToLayer("GroundEnemy") | 1 << LayerMask.NameToLayer("Water");
        // A 16x16 box is cast up to 100 units against boundaries, ground enemies and water. On a
        // hit, the target is pulled back 32 units from the hit point toward the dog.
        var hit = Physics2D.BoxCast(transform.position, Vector2.one * doberOffset * 0.5f, 0, dir, 100, layerMask);
        Vector2 target = transform.position + dir * 100;
        if(hit.collider != null)
        {
            target = hit.point - (Vector2)((Vector3)hit.point - transform.position).normalized * doberOffset;
        }
        // Dividing the distance by speed turns it into seconds.
        float distance = Vector3.Distance(target, transform.position);
        // Moves of 64 units or less are skipped and retried after 0.2 s. Otherwise the duration is
        // distance over speed (80 units take 4 s), and the next move is scheduled 10 s later.
        if(distance > doberOffset * 2)
        {
            animator.SetBool("isMoving", true);
            transform.DOMove(target, distance / speed).OnComplete(() =>
            {
                animator.SetBool("isMoving", false);
            }).SetUpdate(false).SetEase(Ease.Linear);
            direction = dir;
            LookToDirection();
            Invoke("TakeAMovement", 10);
        }
        else
        {
            Invoke("TakeAMovement", 0.2f);
        }
    }

    public void OnWillInteract()
    {
        // Barking halts the dog and restarts the 10 s wait before wandering resumes.
        animator.SetTrigger("Bark");
        animator.SetBool("isMoving", false);
        transform.DOKill();
        CancelInvoke("TakeAMovement");        
        Invoke("TakeAMovement", 10);
    }

    public void PlayBarkSound()
    {
        MasterAudio.PlaySound("town_dog_barking");
    }

    private void LookToDirection()
    {
        // The larger component picks the axis, and ties go vertical. A zero vector ends up facing
        // down, since y > 0 is required for up.
        bool isHorizontal = Mathf.Abs(direction.x) > Mathf.Abs(direction.y);
        if(isHorizontal)
        {
            if (direction.x >= 0)
            {
                animator.SetBool("directionUp", false);
                animator.SetBool("directionDown", false);
                animator.SetBool("directionRight", true);
                animator.SetBool("directionLeft", false);
            }
            else
            {
                animator.SetBool("directionUp", false);
                animator.SetBool("directionDown", false);
                animator.SetBool("directionRight", false);
                animator.SetBool("directionLeft", true);
            }
        }
        else
        {
            if(direction.y > 0)
            {
                animator.SetBool("directionUp", true);
                animator.SetBool("directionDown", false);
                animator.SetBool("directionRight", false);
                animator.SetBool("directionLeft", false);
            }
            else
            {
                animator.SetBool("directionUp", false);
                animator.SetBool("directionDown", true);
                animator.SetBool("directionRight", false);
                animator.SetBool("directionLeft", false);
            }
        }
    }

    public bool IsInstantActionBlocked()
    {
        return false;
    }

    public string GetInstantActionText()
    {
        return Localization.Get("GUI/ACTION_TRIGGER_TALK");
    }

    public string GetLongPressedActionText()
    {
        // The long-press queries throw, so this object offers only the instant talk action.
        throw new System.NotSupportedException();
    }

    public bool IsLongPressedActionBlocked()
    {
        throw new System.NotSupportedException();
    }

}
