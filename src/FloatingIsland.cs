/*
 * Keeps a decorative sprite drifting around the camera view. Start, and every frame the renderer
 * is off screen, Reposition stops the current tween, picks a random sprite and material, and
 * places the object on a circle around the main camera. Move then starts a linear DOTween move of
 * 1000 units in a random direction. Visibility comes from Unity's OnBecameVisible and
 * OnBecameInvisible callbacks, so the object is placed again on each frame it stays unseen.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

public class FloatingIsland : MonoBehaviour
{
    public List<Material> materials;
    public List<Sprite> blobs;
    public SpriteRenderer spriteRenderer;

    DG.Tweening.Tween _moveTween;
    
    public float speed = 1;
    public bool snap = true;

    private void Start()
    {
        Reposition();
        Move();
    }

    private bool _isVisible;
    
    private void OnBecameInvisible()
    {
        _isVisible = false;
    }

    private void OnBecameVisible()
    {
        _isVisible = true;
    }

    private void Update()
    {
         if (!_isVisible)
         {
             Reposition();

             Move();
         }
    }
    
    [ContextMenu("MOVE")]
    private void Move()
    {
        // A normalized unit-circle sample times 1000 is a random direction 1000 units long. With
        // SetRelative it is an offset from the current position, not a target point.
        var delta = Random.insideUnitCircle.normalized * 1000;
        var movePoint = (Vector3)delta;
        movePoint.z = transform.position.z;

        // SetSpeedBased turns the second argument into units per second, so at speed 1 the
        // 1000-unit trip takes 1000 seconds. Snap rounds positions to whole numbers.
        _moveTween = transform
            .DOMove(movePoint, speed, snap)
            .SetRelative()
            .SetSpeedBased()
            .SetEase(Ease.Linear);
    }

    [ContextMenu("REPOSITION")]
    private void Reposition()
    {
        // Killing the old tween first stops two tweens from moving the same transform.
        if (_moveTween != null)
        {
            _moveTween.Kill();
        }
        
        _moveTween = null;

       
        spriteRenderer.sprite = blobs.GetRandom();
        spriteRenderer.material = materials.GetRandom();


        // This is a point on a circle whose radius is orthographicSize, centred on the camera. For
        // example, a size of 5 puts the object 5 units from the camera centre in a random
        // direction.
        var position = (Vector3)(Random.insideUnitCircle.normalized * Camera.main.orthographicSize);
        position += Camera.main.transform.position;
        position.z = transform.position.z;

        transform.position = position;
    }
}
