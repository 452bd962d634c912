/*
 * Makes the sprite pulse without end by fading alpha linearly between 1 and 0.6. Each fade's
 * completion starts the opposite fade, and each half takes duration seconds.
 */
using DG.Tweening;
using UnityEngine;

public class ForgeLight : MonoBehaviour
{
    SpriteRenderer render;
    float alpha = 255f;
    public float duration;
    // Start is called before the first frame update
    void Start()
    {
        render =  GetComponent<SpriteRenderer>();
        TurnOn();
    }

    void  TurnOff(){
        render.DOFade(0.6f, duration).OnComplete(TurnOn).SetEase(Ease.Linear).SetUpdate(false);
    }

    void TurnOn()
    {
        render.DOFade(1, duration).OnComplete(TurnOff).SetEase(Ease.Linear).SetUpdate(false);
    }
}
