/*
 * Stages a town cutscene with two scripted agents, willMind and tomoMind, while the hero
 * controller stays locked. Start clears the area, moves the camera to cameraPoint, initialises
 * both agents and, after 6 seconds, walks willMind to willPoint1, then hides both agents and fires
 * the animator's "start" trigger. OnSwordReceived brings the agents back with sword animators, has
 * the camera track their midpoint, walks them off to the right and destroys this object 23 seconds
 * later. OnDestroy restores the hero at cameraPoint and re-enables the GUI camera and debug panel.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

public class TrailerScene2 :MonoBehaviour
{
    public Transform willPoint1;
    public Transform willPoint2;
    public Transform tomoPoint2;
    public Transform cameraPoint;
    public Transform cameraPoint2;

    public RuntimeAnimatorController willSword;
    public RuntimeAnimatorController tomoSword;

    public DummyMind willMind;
    public DummyMind tomoMind;

    Agent willAgent;
    Agent tomoAgent;

    public Animator anim;

    bool isFollow;
    private HeroMerchantController will;

    // Start is called before the first frame update
    void Start()
    {
        float waitTime = 6;
        FindObjectOfType<MoonlighterConsoleDebugPanel>().Disable();
        CameraManager.Instance._GUICamera.gameObject.SetActive(false);
        will = HeroMerchant.Instance.heroMerchantController;
        will.ForbidMovement();
        will.DisableMoveInput();
        TimeManagerV2.Instance.ChangeToMorning();
        CameraManager.Instance.SetTownArea();
        CameraManager.Instance.StopFollowingTarget();
        CameraManager.Instance.MoveTo(cameraPoint.position, 0.1F);
        // The camera position is also written directly, so it is at cameraPoint from this frame
        // on.
        CameraManager.Instance.transform.position = cameraPoint.position;
        var agentSystem = FindObjectOfType<AgentSystem>();
        Destroy(GameObject.Find("VillageOutdoors"));
        Destroy(GameObject.Find("Grandpa - Zenon"));
        willAgent = willMind.GetComponent<Agent>();
        willAgent.Init(agentSystem, null, null);
        willMind.Init(willAgent);

        // Looks in a 50 by 50 box around tomoMind on the Citizen layer; OverlapBox returns at most
        // one collider, so at most one citizen is removed.
        var collider = Physics2D.OverlapBox(tomoMind.transform.position, Vector2.one * 50, 0, 1 << LayerMask.NameToLayer("Citizen"));
        
        if (collider)
        {
            Destroy(collider.gameObject);
        }
        tomoAgent = tomoMind.GetComponent<Agent>();
        tomoAgent.Init(agentSystem, null, null);
        
        tomoMind.Init(tomoAgent);
        willAgent.GetComponent<DummyBody>().speed = 60;

        tomoAgent.GetComponent<DummyBody>().speed = 60;


        DOVirtual.DelayedCall(waitTime, () =>
        {
            TutorialUtils.MoveAgentToNoPathfinding(willPoint1.position, willMind, () =>
            {
                tomoMind.gameObject.SetActive(false);
                willMind.gameObject.SetActive(false);
                anim.SetTrigger("start");
            });
        });
    }


    // Update is called once per frame
    void Update()
    {
        // While following, each frame re-issues a 3-second camera move toward the point halfway
        // between the two agents.
        if (isFollow)
        {
            CameraManager.Instance.MoveTo((tomoMind.transform.position + willMind.transform.position) * 0.5f, 3);
        }
    }


    public void OnSwordReceived()
    {
        tomoMind.GetComponent<Animator>().runtimeAnimatorController = tomoSword;
        willMind.GetComponent<Animator>().runtimeAnimatorController = willSword;
        tomoMind.gameObject.SetActive(true);
        willMind.gameObject.SetActive(true);
        isFollow = true;
        // willMind heads to willPoint2 with no callback; only tomoMind's arrival sends both agents
        // 1000 units to the right of their points.
        TutorialUtils.MoveAgentToNoPathfinding(willPoint2.position, willMind);
        TutorialUtils.MoveAgentToNoPathfinding(tomoPoint2.position, tomoMind, () =>
        {
            TutorialUtils.MoveAgentToNoPathfinding(tomoPoint2.position + Vector3.right*1000, tomoMind, () =>
            {
                
            });
            TutorialUtils.MoveAgentToNoPathfinding(willPoint2.position + Vector3.right*1000, willMind, () =>
            {
                
            });
        });
        // The destroy timer runs whether or not the agents have reached their points.
        DOVirtual.DelayedCall(3, () =>
        {
            DOVirtual.DelayedCall(20, () =>
            {
                Destroy(gameObject);
            });
        });
    }

    private void OnDestroy()
    {
        will.gameObject.SetActive(true);
        will.AllowMovement();
        will.EnableHeroMerchantArt(true);
        will.EnableMoveInput();
        will.TeleportTo(cameraPoint.position);
        CameraManager.Instance._GUICamera.gameObject.SetActive(true);
        FindObjectOfType<MoonlighterConsoleDebugPanel>().Enable();
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawLine(willPoint1.position, willPoint2.position);
        Gizmos.DrawLine(tomoMind.transform.position, tomoPoint2.transform.position);
    }
}
