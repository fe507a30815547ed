// Stand-in for the game's guns and bullets (global namespace): firing, ammo and reload, bullets
// that fly under a small gravity, hit players and walls, bounce, pass through walls, and set off
// the effects the gun carries. The game itself can't be had here.
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class WeaponHandler : MonoBehaviour
{
    public Gun gun;
}

public class ObjectsToSpawn
{
    public GameObject effect;
}

public class Gun : MonoBehaviour
{
    const float BulletSpeed = 60f, Damage = 25f;
    public int reflects;
    public float knockback = 1f, attackSpeed = 0.3f;
    public bool ignoreWalls;
    public ObjectsToSpawn[] objectsToSpawn = new ObjectsToSpawn[0];
    Vector3 forceShootDir = Vector3.zero;
    float lastShot = float.MinValue;

    /// <summary>
    /// Fires one bullet from the holder along forceShootDir when it is set, else along the
    /// holder's aim. Not before attackSpeed has passed since the last shot unless forced, and not
    /// with an empty gun when it uses ammo.
    /// </summary>
    public bool Attack(float charge, bool forceAttack = false, float damage = 1f, float recoilMultiplier = 1f, bool useAmmo = true)
    {
        var holder = GetComponentInParent<Player>();
        if (holder == null || holder.data.dead || !forceAttack && Time.time < lastShot + attackSpeed) return false;
        var ammo = GetComponentInChildren<GunAmmo>();
        if (useAmmo && ammo != null && !ammo.Take()) return false;
        lastShot = Time.time;
        Vector2 dir = (forceShootDir != Vector3.zero ? forceShootDir : holder.data.input.aimDirection).normalized;
        var bullet = new GameObject("Bullet") { layer = 9 };
        bullet.transform.position = holder.transform.position + (Vector3)(dir * 1.2f);
        bullet.AddComponent<MoveTransform>().velocity = dir * BulletSpeed;
        var hit = bullet.AddComponent<ProjectileHit>();
        hit.ownPlayer = holder;
        hit.damage = Damage * damage;
        hit.knockback = knockback;
        hit.reflectsLeft = reflects;
        hit.ignoreWalls = ignoreWalls;
        hit.objectsToSpawn = objectsToSpawn;
        return true;
    }
}

/// <summary>Refills to maxAmmo once its reload time plus reloadTimeAdd has passed since the last shot.</summary>
public class GunAmmo : MonoBehaviour
{
    const float ReloadTime = 1.5f;
    public int maxAmmo = 3;
    public float reloadTimeAdd;
    int currentAmmo = 3;
    float sinceShot;

    internal bool Take()
    {
        if (currentAmmo <= 0) return false;
        currentAmmo--;
        sinceShot = 0f;
        return true;
    }

    void Update()
    {
        if (currentAmmo >= maxAmmo) return;
        sinceShot += Time.deltaTime * TimeHandler.timeScale;
        if (sinceShot >= ReloadTime + reloadTimeAdd) currentAmmo = maxAmmo;
    }

    /// <summary>Would redraw the ammo display; nothing is drawn.</summary>
    public void ReDrawTotalBullets() { }
}

/// <summary>Moves its object by its velocity, which its gravity pulls down.</summary>
public class MoveTransform : MonoBehaviour
{
    const float Life = 3f;
    public Vector3 velocity;
    public float gravity = 5f;
    float born;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() => born = Time.time;

    void Update()
    {
        if (Time.time - born > Life) { Destroy(gameObject); return; }
        float dt = Time.deltaTime * TimeHandler.timeScale;
        velocity += Vector3.down * gravity * dt;
        transform.position += velocity * dt;
    }
}

/// <summary>A bullet's hits: players other than its owner (a body about a unit round) and walls.</summary>
public class ProjectileHit : MonoBehaviour
{
    public Player ownPlayer;
    internal float damage, knockback;
    internal int reflectsLeft;
    internal bool ignoreWalls;
    internal ObjectsToSpawn[] objectsToSpawn;
    Vector2 last;
    Collider2D passing;

    void Awake() => last = transform.position;

    // Runs after MoveTransform's Update, over the path the bullet took this frame.
    void Update()
    {
        Vector2 from = last, to = transform.position;
        last = to;
        float length = Vector2.Distance(from, to);
        if (length <= 0f) return;
        var dir = (to - from) / length;

        Player target = null;
        float near = length;
        Vector2 point = to;
        foreach (var p in PlayerManager.instance.players.Where(p => p != ownPlayer && !p.data.dead))
        {
            // Where the path first comes within the body's radius of the centre: its start when
            // it starts inside, else the nearer crossing of the unit circle round the centre.
            Vector2 f = from - (Vector2)p.transform.position;
            float b = Vector2.Dot(f, dir), c = Vector2.Dot(f, f) - 1f, room = b * b - c;
            if (c > 0f && (b > 0f || room < 0f)) continue;
            float t = c <= 0f ? 0f : -b - Mathf.Sqrt(room);
            if (t < near) { target = p; near = t; point = from + dir * t; }
        }

        var wall = Physics2D.Raycast(from, dir, length, LayerMask.GetMask("Default"));
        // A bullet passing through a wall meets that wall again from inside until it is out.
        if (wall.collider != passing) passing = null;
        if (wall.collider != null && passing == null && wall.distance < near)
        {
            if (ignoreWalls) passing = wall.collider;
            RPCA_DoHit(wall.point, wall.normal, -1);
        }
        else if (target != null)
            RPCA_DoHit(point, (point - (Vector2)target.transform.position).normalized, target.playerID);
    }

    /// <summary>
    /// A hit at the point: the effects the gun carries go off there; a player (playerID, else -1
    /// for a wall) takes the damage from the owner and is pushed by the knockback. The bullet is
    /// gone after a hit, unless it passes through walls or has bounces left.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_DoHit(Vector2 hitPoint, Vector2 hitNormal, int playerID)
    {
        var move = GetComponent<MoveTransform>();
        foreach (var o in objectsToSpawn ?? new ObjectsToSpawn[0])
            o?.effect?.GetComponentInChildren<Explosion>()?.Explode(hitPoint, ownPlayer);
        var victim = PlayerManager.instance.players.FirstOrDefault(p => p.playerID == playerID);
        if (victim != null)
        {
            Vector2 dir = ((Vector2)move.velocity).normalized;
            victim.data.healthHandler.DoDamage(dir * damage, hitPoint, ownPlayer);
            victim.data.healthHandler.TakeForce(dir * knockback * 10000f);
        }
        else if (ignoreWalls) return;
        else if (reflectsLeft > 0)
        {
            reflectsLeft--;
            Vector2 v = move.velocity;
            move.velocity = v - hitNormal * 2f * Vector2.Dot(v, hitNormal);
            transform.position = hitPoint + hitNormal * 0.05f;
            last = transform.position;
            return;
        }
        Destroy(gameObject);
    }
}

/// <summary>Damages and pushes every living player within its radius.</summary>
public class Explosion : MonoBehaviour
{
    public float radius = 4f, damage = 30f;

    internal void Explode(Vector2 at, Player by)
    {
        foreach (var p in PlayerManager.instance.players.Where(p => !p.data.dead))
        {
            Vector2 away = (Vector2)p.transform.position - at;
            if (away.magnitude > radius) continue;
            p.data.healthHandler.DoDamage(away.normalized * damage, at, by);
            p.data.healthHandler.TakeForce(away.normalized * 15000f);
        }
    }
}
