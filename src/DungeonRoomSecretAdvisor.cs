/*
 * Particle marker placed on one tile of a room; it plays its effect each time that room raises
 * OnRoomEnter. Init must run first: it stores the rooms, subscribes to the entry event, moves the
 * object to the tile's position and sets the effect's duration from a constant.
 */
using DG.Tweening;
using UnityEngine;

public class DungeonRoomSecretAdvisor : MonoBehaviour
{
    private DungeonRoom _secretRoom;
    private DungeonRoom _room;

    public ParticleSystem particles;

    private bool notEnteredYet = true;

    public void Init(DungeonRoom room, DungeonRoom secret, int tile)
    {
        _room = room;
        _secretRoom = secret;
        _room.OnRoomEnter += OnRoomEnter;

        transform.localPosition = room.TranslateTileToPosition(tile);
        // The main module is a struct handle, and assigning through this copy still changes the
        // particle system.
        var main = particles.main;
        main.duration =  Constants.GetFloat("SecretRoomAdvisorDuration");
    }

    private void OnRoomEnter()
    {
        particles.Play();
    }
}
