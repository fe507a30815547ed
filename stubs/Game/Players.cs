// Stand-in for the game's player classes (global namespace): health and damage, plain movement
// with gravity and floors, jumping and input. The game itself can't be had here.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class PlayerManager
{
    public static PlayerManager instance;
    public List<Player> players = new List<Player>();
}

public class Player : MonoBehaviour
{
    public int playerID, teamID;
    public CharacterData data;
}

public class CharacterData : MonoBehaviour
{
    public float health = 100f, maxHealth = 100f;
    public bool dead, isPlaying = true;
    public PhotonView view;
    public PlayerVelocity playerVel;
    public WeaponHandler weaponHandler;
    public CharacterStatModifiers stats;
    public GeneralInput input;
    public HealthHandler healthHandler;
    public List<CardInfo> currentCards = new List<CardInfo>();
}

public class CharacterStatModifiers : MonoBehaviour
{
    /// <summary>Sideways speed in units a second, and the jump's strength.</summary>
    public float movementSpeed = 10f, jump = 1f;
}

public class GeneralInput : MonoBehaviour
{
    public Vector3 direction, aimDirection = new Vector3(1f, 0f, 0f);
    public bool jumpWasPressed, jumpIsPressed, shootWasPressed, shootIsPressed;
}

public class Gravity : MonoBehaviour
{
    public float gravityForce = 30f;
}

public class HealthHandler : MonoBehaviour
{
    /// <summary>Turns a force into a change of velocity.</summary>
    const float Mass = 1000f;
    CharacterData data => GetComponent<CharacterData>();

    /// <summary>Takes the damage's length off health; at 0 the player dies.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoDamage(Vector2 damage, Vector2 position, Player damagingPlayer = null, bool lethal = true)
    {
        var d = data;
        if (d.dead) return;
        d.health -= damage.magnitude;
        if (!lethal) d.health = Mathf.Max(d.health, 1f);
        if (d.health > 0f) return;
        d.dead = true;
        d.isPlaying = false;
    }

    /// <summary>What the damage RPC runs on every client: the damage, from the player with that id.</summary>
    public void RPCA_SendTakeDamage(Vector2 damage, Vector2 position, bool lethal, int playerID)
        => DoDamage(damage, position, PlayerManager.instance.players.FirstOrDefault(p => p.playerID == playerID), lethal);

    public void TakeForce(Vector2 force, ForceMode2D forceMode = ForceMode2D.Impulse, bool forceIgnoreMass = false, bool ignoreBlock = false)
        => data.playerVel.velocity += force / Mass;

    /// <summary>Adds health up to the max.</summary>
    public void Heal(float healAmount)
    {
        var d = data;
        d.health = Mathf.Min(d.maxHealth, d.health + healAmount);
    }
}

/// <summary>Wall collision is off for a number of frames after a teleport.</summary>
public class PlayerCollision : MonoBehaviour
{
    internal int ignoreWallFrames;
    public void IgnoreWallForFrames(int frames) => ignoreWallFrames = frames;
}

/// <summary>
/// Plain movement each frame: gravity pulls down, input moves sideways, and the body (about a unit
/// round) stops on boxes of the Default layer, standing a unit above a floor.
/// </summary>
public class PlayerVelocity : MonoBehaviour
{
    const float Body = 1f;
    internal Vector2 velocity;

    void Update()
    {
        var data = GetComponent<CharacterData>();
        if (data.dead) return;
        float dt = Time.deltaTime * TimeHandler.timeScale;
        velocity.y -= GetComponent<Gravity>().gravityForce * dt;
        float target = data.input.direction.x * data.stats.movementSpeed;
        velocity.x += (target - velocity.x) * Mathf.Clamp01(10f * dt);

        var collision = GetComponent<PlayerCollision>();
        bool walls = collision.ignoreWallFrames <= 0;
        if (!walls) collision.ignoreWallFrames--;
        Vector2 at = transform.position;
        at = Step(at, new Vector2(velocity.x * dt, 0f), walls, ref velocity.x);
        at = Step(at, new Vector2(0f, velocity.y * dt), walls, ref velocity.y);
        transform.position = new Vector3(at.x, at.y, transform.position.z);
    }

    /// <summary>Moves by the step unless that brings a box within a body's reach; then the body stops against it.</summary>
    static Vector2 Step(Vector2 at, Vector2 step, bool walls, ref float speed)
    {
        float length = step.magnitude;
        if (!walls || length <= 0f) return at + step;
        var hit = Physics2D.Raycast(at, step, length + Body, LayerMask.GetMask("Default"));
        // A body that is already inside a box moves freely, so that it can get out.
        if (hit.collider == null || hit.distance <= 0f) return at + step;
        speed = 0f;
        return hit.point - step / length * Body;
    }
}

public class PlayerJump : MonoBehaviour
{
    const float Speed = 25f;

    /// <summary>Pushes up by the jump stat when standing on something, or when forced.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Jump(bool forceJump = false)
    {
        var data = GetComponent<CharacterData>();
        bool standing = Physics2D.Raycast(transform.position, Vector2.down, 1.3f, LayerMask.GetMask("Default")).collider != null;
        if (data.dead || !standing && !forceJump) return;
        data.playerVel.velocity.y = Speed * data.stats.jump;
    }
}
