/*
 * Flies a rock from its pile toward the hero, bouncing it off boundary and obstacle layers until
 * it runs out of bounces and drops to the floor; ReturnToPileOfRocks carries it back to the pile
 * instead. StartMove sets the layer mask, aims at the hero and calls MoveTowards, which box-casts
 * ahead and chains a shake tween into a flight tween whose completion calls Bounce. Bounce
 * reflects off the stored hit and either flies again or hands over to StopProjectileSlowly, whose
 * landing leads to StopProjectile. While isMoving, Update also runs a velocity-based ray check.
 * Both paths share currentNumberOfCollisions, projectileDirection and the room bounds read once in
 * Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

public class PileOfRocksProjectile : MonoBehaviour
{
    /// <summary>
    /// Length of the three rays Update casts each frame while isMoving.
    /// </summary>
    public float colliderDistace;

    [HideInInspector]
    public Vector2 projectileDirection;

    public GameObject projectileOwner;
    public GameObject projectileArt;
    public GameObject shadowSprite;
    public GameObject rockSprite;
    public ParticleSystem dustParticles;
    public ParticleSystem movementParticles;
    /// <summary>
    /// Passed to RotateVector, positive and negative, to build the two side probe directions in
    /// Update.
    /// </summary>
    public float checkAngle = 45f;
    /// <summary>
    /// Bounce and Update both increment the counter first, so with 5 the sixth contact ends the
    /// flight.
    /// </summary>
    public int maxNumberOfCollisions = 5;
    /// <summary>
    /// Side of the square box cast ahead of the rock, and also how far each flight target is pulled
    /// back from the hit point.
    /// </summary>
    public float size;

    /// <summary>
    /// The final hop moves this far toward the last hit, over lastBounceDuration seconds.
    /// </summary>
    public float lastBounceDistance = 0.1f;
    public float lastBounceDuration = 0.25f;

    public Color outlineOnColor;
    public Color outlineOffColor;
    public Animator rockAnim;
    /// <summary>
    /// Fractions of the room width and height that shift and trim the clamping range for tween
    /// targets and the gizmo box.
    /// </summary>
    [Range(0,1)]
    public float yBoundOffset;
    [Range(0,1)]
    public float xBoundOffset;

    /// <summary>
    /// shootCurve eases each flight; the shake settings drive the X wobble played before each
    /// flight and before returning to the pile.
    /// </summary>
    public AnimationCurve shootCurve;
    public AnimationCurve shakeCurve;
    public float shakeTime;
    public float shakeAmount;

    /// <summary>
    /// Shared bounce counter: Bounce and Update increment it, StartMove resets it and
    /// OnCollisionEnter2D forces it to the limit.
    /// </summary>
    private int currentNumberOfCollisions;
    /// <summary>
    /// Flight duration is distance divided by speed, so 600 gives about 0.017 s for a 10-unit hop;
    /// StopProjectile zeroes speed and StartMove restores it from here.
    /// </summary>
    float initialSpeed = 600;
    private float speed = 600;

    private bool isMoving;
    private Rigidbody2D body;
    /// <summary>
    /// Assigned only in StartMove, so the casts in MoveTowards, Update and StopProjectileSlowly
    /// need StartMove to have run.
    /// </summary>
    private LayerMask mask;
    /// <summary>
    /// Last box cast from MoveTowards or StopProjectileSlowly; Bounce reads its normal once the
    /// flight tween ends.
    /// </summary>
    private RaycastHit2D hit;
    /// <summary>
    /// Side probe directions, recomputed on each reflection in Update; they stay zero until the
    /// first one.
    /// </summary>
    private Vector2 projectileRightDirection;
    private Vector2 projectileLeftDirection;
    /// <summary>
    /// Equals minus the shadow's local Y; it is added to the final hop target when that hop heads
    /// downward.
    /// </summary>
    private Vector2 offsetPosition;
    private Rect bounds;

    void Start()
    {
        body = gameObject.GetComponent<Rigidbody2D>();
        // The collider is a trigger at rest; StartMove makes it solid and StopProjectile turns it
        // back into a trigger.
        gameObject.GetComponent<CircleCollider2D>().isTrigger = true;
        offsetPosition = new Vector2(0, -shadowSprite.transform.localPosition.y);
        // Requires DungeonManager to have a current room when Start runs.
        bounds = GetCurrentRoomBounds();
    }

    public void StartMove(){
        movementParticles.Play();
        gameObject.GetComponent<CircleCollider2D>().isTrigger = false;
        rockSprite.GetComponent<SpriteRenderer>().material.SetColor("_Color", outlineOnColor);
        
        // Arms the rock: solid collider, lit outline, full speed and the boundary mask, with the
        // direction normalised toward the hero and the shadow parented so it travels along.
        speed = initialSpeed;

        mask = (1 << LayerMask.NameToLayer("LevelBoundary") | 1 << LayerMask.NameToLayer("RisenObstacle") | 1 << LayerMask.NameToLayer("EnemyBoundary"));
        
        LayerMask ObstacleMask = (1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("RisenObstacle") | 1 << LayerMask.NameToLayer("SunkenObstacle") | 1 << LayerMask.NameToLayer("EnemyBoundary"));
        RaycastHit2D _hit = Physics2D.Raycast(transform.position, (HeroMerchant.Instance.transform.position - transform.position), 1000,ObstacleMask);
        projectileDirection = (HeroMerchant.Instance.transform.position - transform.position).normalized;

        AssignShadowParent();
        MoveTowards(projectileDirection);

        // MoveTowards only starts tweens, and Bounce runs when they finish, so it sees this reset
        // counter.
        currentNumberOfCollisions = 0;
        isMoving = true;
    }

    /// <summary>
    /// Box-casts up to 1000 units along _direction and kills running tweens on the root. On a hit,
    /// it shakes along X, then flies to a clamped point short of the hit, and that flight's
    /// completion calls Bounce. With no hit the rock stops at once.
    /// </summary>
    public void MoveTowards(Vector2 _direction){
        projectileDirection = _direction;

        hit = Physics2D.BoxCast(transform.position,Vector2.one * size, 0f, projectileDirection, 1000, mask);
        transform.DOKill();

        if(hit.collider != null)
        {
            // Pulls the target back by size along the line to the hit: from (0,0) toward a hit at
            // (10,0) with size 1, the target becomes (9,0).
            Vector2 hitPointtmp = hit.point - (Vector2)transform.position;
            hitPointtmp = ((hitPointtmp.magnitude - size)*hitPointtmp.normalized) + (Vector2)transform.position;

            // Clamps x into [left + width*xBoundOffset, right + width*xBoundOffset] and y into
            // [bottom + height*yBoundOffset, top]; x 0, width 20 and offset 0.1 give x in [2, 22].
            Vector2 hitPoint = (Vector2)new Vector3(Mathf.Clamp(hitPointtmp.x, bounds.position.x + bounds.width * xBoundOffset, bounds.width + bounds.position.x + bounds.width * xBoundOffset),
                                                Mathf.Clamp(hitPointtmp.y, bounds.position.y + yBoundOffset * bounds.height, bounds.height + bounds.position.y));

            Tweener shakeTween = transform.DOMoveX(shakeAmount+transform.position.x,shakeTime,false).SetEase(shakeCurve).OnComplete(()=>{
                // Duration is measured when the shake ends, from the current position to the raw
                // hit point, but the tween ends at the clamped point.
                transform.DOMove(hitPoint, Vector2.Distance(transform.position, hit.point)/speed, false).SetEase(shootCurve).SetUpdate(false).OnComplete(Bounce);
            });
        }
        else
        {
            StopProjectile();
        }
    }

    /// <summary>
    /// After the shake, the rock sprite drops to local Y 0, the shadow shows and Flying is set
    /// while the root moves to the pile in 0.5 s; arrival detaches the shadow.
    /// </summary>
    public void ReturnToPileOfRocks(Vector2 pileOfRocksPosition){
        Tweener shakeTween = transform.DOMoveX(shakeAmount+transform.position.x,shakeTime,false).SetEase(shakeCurve).OnComplete(()=>{
            float riseTime = 0.5f;
            Tweener riseTween = rockSprite.transform.DOLocalMoveY(0f, riseTime, false);
            shadowSprite.SetActive(true);
            rockAnim.SetBool("Flying",true);
            transform.DOMove(pileOfRocksPosition, riseTime, false).OnComplete(RemoveShadowParent);
        });
    }

    public void RemoveShadowParent(){
        // Moves the shadow to the rock's grandparent so it stops following the rock; this needs a
        // parent that has its own parent.
        shadowSprite.transform.parent = transform.parent.parent;
    }

    public void AssignShadowParent(){
        // Parents the shadow under the rock's first child so it moves with the rock in flight.
        shadowSprite.transform.parent = transform.GetChild(0).transform;
    }

    /// <summary>
    /// Runs when a flight tween ends. It reflects the direction about the stored hit normal and
    /// scales it by speed. Within the limit it flies again; past the limit it makes the final hop
    /// and chains StopProjectile to that hop's tween.
    /// </summary>
    private void Bounce()
    {
        currentNumberOfCollisions++;
        projectileDirection = (Vector3.Reflect(projectileDirection,hit.normal).normalized) * speed;
        if(currentNumberOfCollisions <= maxNumberOfCollisions)
        {
            MoveTowards(projectileDirection);
        }
        else
        {
            StopProjectileSlowly(projectileDirection)
                .OnComplete(StopProjectile);
        }
    }

    // Update is called once per frame
    public void Update()
    {
        if(isMoving){
            // This local hit hides the field, so the normal that Bounce reads is not changed here.
            RaycastHit2D hit = Physics2D.Raycast(transform.position ,projectileDirection, colliderDistace, mask);
            RaycastHit2D rightHit = Physics2D.Raycast(transform.position ,projectileRightDirection, colliderDistace, mask);
            RaycastHit2D leftHit = Physics2D.Raycast(transform.position ,projectileLeftDirection, colliderDistace, mask);

            // Left is checked first, so when the front misses and both sides hit, left wins; right
            // applies only when left also missed.
            if(hit.collider == null && leftHit.collider != null){
                hit = leftHit;
                projectileDirection = projectileLeftDirection;
            }

            if(hit.collider == null && rightHit.collider != null){
                hit = rightHit;
                projectileDirection = projectileRightDirection;
            }

            if(hit.collider != null){
                // This path shares the contact limit with Bounce; going over it turns the collider
                // back into a trigger and halts the body.
                currentNumberOfCollisions++;

                if(currentNumberOfCollisions > maxNumberOfCollisions)
                {
                    gameObject.GetComponent<CircleCollider2D>().isTrigger = true;
                    StopProjectile();
                    isMoving = false;
                    body.velocity = Vector2.zero; 
                }
                if(isMoving)
                {
                    // Reflects, scales to speed and drives the Rigidbody2D directly; the side
                    // probes then follow the new heading.
                    projectileDirection = (Vector3.Reflect(projectileDirection,hit.normal).normalized) * speed;//prediccion
                    projectileRightDirection = ((Vector3)projectileDirection).RotateVector(checkAngle, false); //prediccion
                    projectileLeftDirection = ((Vector3)projectileDirection).RotateVector(-checkAngle, false); //prediccion
                    body.velocity = projectileDirection;
                }
            }
        }

    }

    public void OnCollisionEnter2D(Collision2D other){

        if (other.gameObject.CompareTag("Player") || other.gameObject.CompareTag("Shield"))
        {
            // Reports the hit to the owner's PileOfRocksBehaviour and sets the count to the limit,
            // so this Bounce lands one past it and goes straight to the final hop.
            projectileOwner.GetComponent<PileOfRocksBehaviour>().AttackHit(other.gameObject);//Dañar al vendedor
            currentNumberOfCollisions = maxNumberOfCollisions;

            Bounce();
        }
    }

    public void StopProjectile(){

        // Kills tweens, makes the collider a trigger, zeroes velocity and speed, clears Flying and
        // switches the outline off.
        transform.DOKill();
        gameObject.GetComponent<CircleCollider2D>().isTrigger = true;
        isMoving = false;
        body.velocity = Vector2.zero;
        isMoving = false;
        speed = 0;
        rockAnim.SetBool("Flying",false);
        rockSprite.GetComponent<SpriteRenderer>().material.SetColor("_Color", outlineOffColor);
    }


    /// <summary>
    /// Final hop: after a box cast, the root moves lastBounceDistance toward the hit while the rock
    /// sprite drops to the shadow's local Y, landing in TouchFloor. Returns the move tween so the
    /// caller can chain onto it, or null after stopping at once if nothing is hit.
    /// </summary>
    public Tweener StopProjectileSlowly(Vector2 _direction){

        projectileDirection = _direction;

        hit = Physics2D.BoxCast(transform.position,Vector2.one * size, 0f, projectileDirection, 1000, mask);
        transform.DOKill();

        if(hit.collider != null)
        {
            Vector2 hitPointtmp = hit.point - (Vector2)transform.position;
            Vector2 hitPointtmpNormalised = hitPointtmp.normalized;
            
            // A downward heading also adds offsetPosition to the target's y.
            if(hitPointtmpNormalised.y<0){
                hitPointtmp = (lastBounceDistance*hitPointtmp.normalized) + (Vector2)transform.position + offsetPosition;
                hitPointtmp = (Vector2)new Vector3(Mathf.Clamp(hitPointtmp.x, bounds.position.x + bounds.width * xBoundOffset, bounds.width + bounds.position.x + bounds.width * xBoundOffset),
                                                Mathf.Clamp(hitPointtmp.y, bounds.position.y + yBoundOffset * bounds.height, bounds.height + bounds.position.y));
            }else{
                // Heading (1,0) from (3,2) with lastBounceDistance 0.1 gives (3.1,2) before
                // clamping.
                hitPointtmp = (lastBounceDistance*hitPointtmp.normalized) + (Vector2)transform.position;
                hitPointtmp = (Vector2)new Vector3(Mathf.Clamp(hitPointtmp.x, bounds.position.x + bounds.width * xBoundOffset, bounds.width + bounds.position.x + bounds.width * xBoundOffset),
                                                Mathf.Clamp(hitPointtmp.y, bounds.position.y + yBoundOffset * bounds.height, bounds.height + bounds.position.y));
            }

            // The sprite drop and the root move share lastBounceDuration and linear easing, so
            // TouchFloor fires as the hop ends.
            Tweener riseTween = rockSprite.transform.DOLocalMoveY(shadowSprite.transform.localPosition.y, lastBounceDuration, false).SetEase(Ease.Linear).OnComplete(TouchFloor);
            return transform.DOMove(hitPointtmp, lastBounceDuration, false).SetEase(Ease.Linear).SetUpdate(false);
        }
        else
        {
            StopProjectile();
        }

        return null;
    }

    private void TouchFloor(){
        // Landing effects: a dust burst, the trail stopping, the outline fading, the shadow hidden
        // and Flying cleared.
        dustParticles.Play();
        movementParticles.Stop();
        StartCoroutine("FadeOutline");
        
        shadowSprite.SetActive(false);
        rockAnim.SetBool("Flying",false);
    }

    private Rect GetCurrentRoomBounds(){
        // Reads whichever room is current at call time; only Start calls this.
        DungeonRoom room = DungeonManager.Instance.currentDungeonRoom;
        Vector3 roomPosition = room.transform.position;
        return room.GetRoomBounds();
    }

     IEnumerator FadeOutline()
     {
        // Over 0.15 s, the outline alpha goes from outlineOnColor.a to outlineOffColor.a, one step
        // per frame, with outlineOnColor's RGB kept throughout. At 0.075 s it is halfway, and
        // because Lerp clamps t, an overshooting last frame sets the end alpha.
        float fadeOutTime = 0.15f;
        float elapsedTime = 0;
        while (elapsedTime < fadeOutTime)
        {
            elapsedTime += Time.deltaTime;
            float alpha = Mathf.Lerp(outlineOnColor.a,outlineOffColor.a, (elapsedTime / fadeOutTime));
            Color currentOutlineColor = new Color(outlineOnColor.r,outlineOnColor.g,outlineOnColor.b,alpha);
            rockSprite.GetComponent<SpriteRenderer>().material.SetColor("_Color", currentOutlineColor);
            yield return null;
        }
        
     }

    private void OnDrawGizmos() {

        Gizmos.color = Color.magenta;
        Vector2 position = bounds.position;
        // Wire box centred on the room rectangle and shrunk by the offset fractions: width 20 with
        // xBoundOffset 0.1 draws 18 wide.
        Gizmos.DrawWireCube(new Vector2(position.x + bounds.width * 0.5f, bounds.position.y + bounds.height * 0.5f),new Vector2(bounds.width * (1- xBoundOffset),bounds.height* (1 - yBoundOffset)));
    }
}
