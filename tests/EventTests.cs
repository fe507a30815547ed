/*
 * Exercises each round event by starting it through Game.Start, advancing simulated time with
 * Engine.Run or single Engine.Frame steps, and asserting both the in-round effect and that
 * Game.End restores every changed stat, hook and scene object. The tests assume three players
 * indexed 0 to 2 and a base health of 100, so a plain shot lowers health by 25. Checks on
 * destroyed objects always run one frame after Game.End, because Unity removes objects passed to
 * Destroy only at the end of a frame.
 */
using System.Linq;
using HarmonyLib;
using RoundEvents;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Each event run through the Director, as the program runs it: its effect, then everything put back.</summary>
public class EventTests
{
    /// <summary>
    /// Short helpers that keep the asserts readable, resolving a player index to its Player and to
    /// the gun held by its weapon handler.
    /// </summary>
    static Player P(int id) => Game.P(id);
    static Gun GunOf(int id) => P(id).data.weaponHandler.gun;
    static void Run(float seconds) => Engine.Run(seconds);

    [Fact]
    public void HotPotatoPassesByShotAndBlowsUpTheHolder()
    {
        // The holder is read only after two seconds have run, so the event is expected to have
        // picked a holder among the three players by then.
        var ev = Game.Start("hotpotato");
        Run(2f);
        int holder = ev.Holder, other = holder == 0 ? 1 : 0;
        Assert.InRange(holder, 0, 2);
        P(other).transform.position = P(holder).transform.position + new Vector3(4f, 0f, 0f);
        // The second player is moved four units to the holder's right and shot directly, so the
        // hit lands within the 0.2 seconds run before the holder is checked again.
        Game.Shoot(holder, Game.Aim(holder, other));
        Run(0.2f);
        Assert.Equal(other, ev.Holder);
        // The new holder is expected to be dead 15.2 seconds later, when the potato goes off.
        Run(15.2f);
        Assert.True(P(other).data.dead);
        Game.End();
        Engine.Frame(1f / 60f);
        // Every TextMeshPro label must be gone once the event ends, including inactive ones, since
        // FindObjectsOfTypeAll also returns those.
        Assert.Empty(Resources.FindObjectsOfTypeAll<TextMeshPro>());
    }

    [Fact]
    public void HotPotatoPassesOnlyFromTheHolderAndNotStraightBack()
    {
        var ev = Game.Start("hotpotato");
        Run(2f);
        // Players a and b are the other two indices, taken in turn after the holder with modulo 3.
        int h = ev.Holder, a = (h + 1) % 3, b = (h + 2) % 3;
        void Hit(int from, int to) => P(to).data.healthHandler.DoDamage(new Vector2(0f, 5f), Vector2.zero, P(from));
        // Damage between non-holders and the holder hitting itself must both leave the holder
        // unchanged.
        Hit(a, b);
        Hit(h, h);
        Assert.Equal(h, ev.Holder);
        Hit(h, a);
        // An immediate hit back from the new holder is ignored, so a stays holder; after 0.35
        // seconds the same hit passes the potato back to h.
        Hit(a, h);
        Assert.Equal(a, ev.Holder);
        Run(0.35f);
        Hit(a, h);
        Assert.Equal(h, ev.Holder);
        Game.End();
    }

    [Fact]
    public void MusicalChairsSwapsEveryoneOntoAnotherSpot()
    {
        Game.Start("musicalchairs");
        var before = Enumerable.Range(0, 3).Select(i => P(i).transform.position.x).ToArray();
        Run(6f);
        // Single fails unless exactly one UI label reads "SWAP IN 2" six seconds in, two seconds
        // before the swap.
        var warn = Object.FindObjectsOfType<TextMeshProUGUI>().Single(t => t.text == "SWAP IN 2");
        Run(2.1f);
        var after = Enumerable.Range(0, 3).Select(i => P(i).transform.position.x).ToArray();
        // Each player must have moved more than one unit, so nobody keeps their own spot.
        Assert.All(Enumerable.Range(0, 3), i => Assert.True(Mathf.Abs(after[i] - before[i]) > 1f));
        // The set of x positions is unchanged after rounding, so players trade existing spots
        // rather than landing at new places; the starting x values are expected to be whole
        // numbers.
        Assert.Equal(before.OrderBy(x => x), after.OrderBy(x => x).Select(x => (float)System.Math.Round(x)));
        Game.End();
        Engine.Frame(1f / 60f);
        Assert.True(warn == null);
    }

    [Fact]
    public void OneShotGivesOneKillingBulletThenPutsTheAmmoBack()
    {
        Game.Start("oneshot");
        var ammo = GunOf(0).GetComponentInChildren<GunAmmo>();
        // During the event the gun holds a single round and reloads 1.5 seconds slower, so a
        // second attack straight after the first fails.
        Assert.Equal((1, 1.5f), (ammo.maxAmmo, ammo.reloadTimeAdd));
        P(0).data.input.aimDirection = Game.Aim(0, 1);
        Assert.True(GunOf(0).Attack(0f, true, 1f, 1f, true));
        Assert.False(GunOf(0).Attack(0f, true, 1f, 1f, true));
        Run(0.2f);
        Assert.True(P(1).data.dead);

        Game.End();
        // Ending the event restores three rounds and no extra reload time, and four quick attacks
        // yield exactly three shots.
        Assert.Equal((3, 0f), (ammo.maxAmmo, ammo.reloadTimeAdd));
        Assert.Equal(3, Enumerable.Range(0, 4).Count(_ => GunOf(0).Attack(0f, true, 1f, 1f, true)));
    }

    [Fact]
    public void OneShotLeavesSelfHitsAndHitsWithoutAnAttackerAlone()
    {
        Game.Start("oneshot");
        var own = P(0).data.healthHandler;
        // A 20-point hit with no attacker and a 20-point self-hit are taken as normal damage: 100
        // - 20 - 20 = 60, with no instant kill.
        own.DoDamage(new Vector2(0f, 20f), Vector2.zero, null);
        own.DoDamage(new Vector2(0f, 20f), Vector2.zero, P(0));
        Assert.Equal(60f, P(0).data.health);
        Game.End();
    }

    [Fact]
    public void PaybackFiresBackOnceAndNotAgain()
    {
        Game.Start("payback");
        Game.Shoot(1, Game.Aim(1, 0));
        Run(1f);
        // Player 1 shoots player 0 once; both lose 25, player 1 through the return shot, and the
        // return shot does not trigger another one.
        Assert.Equal(75f, P(0).data.health);
        Assert.Equal(75f, P(1).data.health);
        // The gun's private forceShootDir must be back to zero after the return shot, so later
        // shots aim normally.
        Assert.Equal(Vector3.zero, AccessTools.Field(typeof(Gun), "forceShootDir").GetValue(GunOf(0)));
        Game.End();
        // Ending the event clears the after-damage hook.
        Assert.Null(Hooks.AfterDamage);
    }

    [Fact]
    public void VampireHealsByTheDamageDealtUpToMax()
    {
        Game.Start("vampire");
        void Hit() { Game.Shoot(0, Game.Aim(0, 1)); Run(0.2f); }
        P(0).data.health = 50f;
        Hit();
        // Healing equals damage dealt: 50 + 25 = 75 for the shooter while the victim drops from
        // 100 to 75.
        Assert.Equal((75f, 75f), (P(0).data.health, P(1).data.health));
        P(0).data.health = 90f;
        Hit();
        // Healing is capped at max health: 90 + 25 would be 115 but stops at 100.
        Assert.Equal((100f, 50f), (P(0).data.health, P(1).data.health));
        // Only what the victim had counts.
        P(0).data.health = 50f;
        P(1).data.health = 10f;
        Hit();
        Assert.True(P(1).data.dead);
        // The victim had 10 health, so the shooter heals 10, from 50 to 60, not the full 25.
        Assert.Equal(60f, P(0).data.health);
        Game.End();
        Assert.Null(Hooks.AfterDamage);
    }

    [Fact]
    public void GravityFlipPutsPlayersOnTheCeilingThenBack()
    {
        var ev = Game.Start("gravityflip");
        Run(11f);
        // By eleven seconds the flip has happened, gravity force is zero and the player rests near
        // y = 11, against the ceiling.
        Assert.Equal("gravity up", ev.Phase);
        Assert.Equal(0f, P(0).GetComponent<Gravity>().gravityForce);
        Assert.Equal(11f, P(0).transform.position.y, 1);
        // Jumping pushes away from the ceiling, and a new bullet falls upwards.
        P(0).GetComponent<PlayerJump>().Jump();
        Assert.True(Util.GetVel(P(0)).y <= -25f);
        Game.Shoot(0, Vector2.down);
        Engine.Frame(1f / 60f);
        // A bullet fired during the flip gets a MoveTransform gravity of -5, so it falls upward.
        Assert.Equal(-5f, Object.FindObjectsOfType<MoveTransform>().Single().gravity);
        Game.End();
        // Ending the event puts the normal gravity force of 30 back.
        Assert.Equal(30f, P(0).GetComponent<Gravity>().gravityForce);
    }

    [Fact]
    public void ClosingRingBurnsThoseOutsideIt()
    {
        var ev = Game.Start("closingring");
        // The ring begins with a radius of about 35.56 and has shrunk to about 7.82 after 23.5
        // seconds.
        Assert.Equal(35.56f, ev.Radius, 1);
        P(1).transform.position = new Vector3(0f, -3f, 0f);
        Run(23.5f);
        Assert.Equal(7.82f, ev.Radius, 1);
        // Player 0 is outside the shrunken ring and has burned to death, while player 1, placed at
        // (0, -3), is inside and keeps full health.
        Assert.True(P(0).data.dead);
        Assert.Equal(100f, P(1).data.health);
        Game.End();
        Engine.Frame(1f / 60f);
        // The ring's LineRenderer, named RoundEventsRing, must be removed after the event ends.
        Assert.DoesNotContain(Object.FindObjectsOfType<LineRenderer>(), l => l.name == "RoundEventsRing");
    }

    [Fact]
    public void GhostBulletsGoThroughWallsUntilTheEnd()
    {
        Game.Start("ghostbullets");
        Game.Shoot(1, Game.Aim(1, 2));
        Run(0.6f);
        // With ghost bullets the shot from player 1 reaches player 2 through the wall between
        // them.
        Assert.Equal(75f, P(2).data.health);
        Game.End();
        Assert.False(GunOf(1).ignoreWalls);
        Game.Shoot(1, Game.Aim(1, 2));
        Run(0.6f);
        // After the event a wall-blocked shot no longer hits, so player 2 keeps the 75 left by the
        // first shot.
        Assert.Equal(75f, P(2).data.health);
    }

    [Fact]
    public void LightsOutDimsTheMapAndHidesTheGlow()
    {
        Game.Start("lightsout");
        var map = MapManager.instance.currentMap.Map;
        var floor = map.GetComponentsInChildren<SpriteRenderer>().Single(s => s.name == "Floor");
        var glow = map.GetComponentsInChildren<SpriteRenderer>(true).Single(s => s.name == "Glow");
        var line = map.GetComponentsInChildren<LineRenderer>().Single();
        Run(1.5f);
        Assert.Equal(0.6f * 0.07f, floor.color.r, 3);
        Assert.Equal(0.07f, line.startColor.r, 3);
        Assert.False(glow.enabled);
        Game.End();
        Assert.Equal(0.6f, floor.color.r, 3);
        Assert.Equal(1f, line.startColor.r, 3);
        Assert.True(glow.enabled);
    }

    [Fact]
    public void TelefragMovesTheShooterOutFromTheHitUnlessTheSpotIsTaken()
    {
        Game.Start("telefrag");
        Game.Shoot(1, Game.Aim(1, 2));
        Run(0.2f);
        // Hitting player 2 moves shooter 1 to an x of about -2.5.
        Assert.Equal(-2.5f, P(1).transform.position.x, 1);

        // A shot into the floor would put p0 where a crate stands.
        var crate = new GameObject("Crate");
        crate.transform.position = new Vector3(-11f, -7.6f, 0f);
        crate.AddComponent<BoxCollider2D>();
        Game.Shoot(0, new Vector2(1f, -1f).normalized);
        Run(0.2f);
        // With the crate at -11 the shooter lands at -12 instead; once the crate is gone and a
        // frame has run, the same shot puts it at -11.
        Assert.Equal(-12f, P(0).transform.position.x, 1);
        Object.Destroy(crate);
        Engine.Frame(1f / 60f);
        Game.Shoot(0, new Vector2(1f, -1f).normalized);
        Run(0.2f);
        Assert.Equal(-11f, P(0).transform.position.x, 1);

        // A hit on a player puts the shooter beside that body, on the side the shot came from.
        P(2).transform.position = new Vector3(-20f, P(0).transform.position.y, 0f);
        Game.Shoot(2, Game.Aim(2, 0));
        Run(0.2f);
        // Player 2 fires from x = -20 and lands at about -13.5, on the near side of player 0
        // rather than inside it.
        Assert.Equal(-13.5f, P(2).transform.position.x, 1);
        Game.End();
        // Ending the event clears the bullet-hit hook.
        Assert.Null(Hooks.BulletHit);
    }

    [Fact]
    public void RedLightZapsOnlyThoseWhoMoveOnRed()
    {
        var ev = Game.Start("redlight");
        P(0).data.input.direction = new Vector3(1f, 0f, 0f);
        // Frames are stepped one at a time, up to twelve seconds, until the phase becomes red,
        // with player 0 holding right the whole time.
        for (int i = 0; i < 12 * 60 && ev.Phase != "red"; i++) Engine.Frame(1f / 60f);
        Assert.Equal("red", ev.Phase);
        // Nothing on green or yellow, nor in the grace; then the first chunk, then a tick each 0.1 s.
        Run(0.1f);
        Assert.Equal(100f, P(0).data.health);
        Run(0.1f);
        // The first 0.1 seconds of red are a grace period; then 10 is taken, then 4 per 0.1-second
        // tick: 100 to 90 to 86.
        Assert.Equal(90f, P(0).data.health, 3);
        Run(0.1f);
        Assert.Equal(86f, P(0).data.health, 3);
        // Player 1 gives no input and stays at full health.
        Assert.Equal(100f, P(1).data.health);
        Game.End();
        Engine.Frame(1f / 60f);
        // The RedLightUi object must be destroyed after the event ends.
        Assert.DoesNotContain(Object.FindObjectsOfType<GameObject>(), g => g.name == "RedLightUi");
    }

    [Fact]
    public void ExplodingBulletsBlowUpWhereTheyLand()
    {
        Game.Start("explodingbullets");
        Assert.Single(GunOf(1).objectsToSpawn);
        P(2).transform.position = new Vector3(2.5f, -9f, 0f);
        Game.Shoot(1, new Vector2(1f, 0f));
        Run(0.2f);
        // Player 2 stands at the shot's landing point and loses 30 from the explosion.
        Assert.Equal(70f, P(2).data.health);
        Game.End();
        // The single spawned object added to the gun is removed when the event ends.
        Assert.Empty(GunOf(1).objectsToSpawn);
    }

    [Fact]
    public void TrampolineThrowsStandingPlayersUp()
    {
        Game.Start("trampoline");
        P(1).transform.position = new Vector3(-6f, 0f, 0f);
        Engine.Frame(1f / 60f);
        // In one frame standing player 0 is thrown up faster than 30, while player 1, lifted to y
        // = 0 and in the air, is only falling.
        Assert.True(Util.GetVel(P(0)).y > 30f);
        Assert.True(Util.GetVel(P(1)).y < 0f);
        Game.End();
        GameScene.Respawn();
        Engine.Frame(1f / 60f);
        // After the event and a respawn, standing players are no longer launched.
        Assert.True(Util.GetVel(P(0)).y <= 0f);
    }

    [Fact]
    public void BouncyBulletsComeBackOffTheWall()
    {
        Game.Start("bouncy");
        Assert.Equal(5, GunOf(1).reflects);
        P(0).transform.position = new Vector3(-20f, -9f, 0f);
        Game.Shoot(1, new Vector2(1f, 0f));
        Run(0.6f);
        // Player 0 stands behind the shooter at x = -20, so the 25 damage can only come from a
        // shot that bounced back off the wall.
        Assert.Equal(75f, P(0).data.health);
        Game.End();
        Assert.Equal(0, GunOf(1).reflects);
    }

    [Fact]
    public void BouncyBulletsLeaveAGunNearEndlessBouncesAlone()
    {
        Game.Fresh();
        GunOf(0).reflects = int.MaxValue - 2;
        Director.Force("bouncy");
        Game.Point();
        // A gun already at int.MaxValue - 2 reflects keeps that count, since adding 5 would pass
        // int.MaxValue; the other gun gains 5 as usual.
        Assert.Equal((int.MaxValue - 2, 5), (GunOf(0).reflects, GunOf(1).reflects));
        Game.End();
        // The restore likewise leaves the near-maximum count alone and returns the other gun to 0.
        Assert.Equal((int.MaxValue - 2, 0), (GunOf(0).reflects, GunOf(1).reflects));
    }

    [Fact]
    public void SpeedRushSpeedsEveryoneUpForTheRound()
    {
        Game.Start("speedrush");
        // The event multiplies movement speed by 1.6 (10 to 16) and attack speed by 0.6 (0.3 to
        // 0.18); ending it puts both back.
        Assert.Equal(16f, P(2).data.stats.movementSpeed, 3);
        Assert.Equal(0.18f, GunOf(2).attackSpeed, 3);
        Game.End();
        Assert.Equal(10f, P(2).data.stats.movementSpeed, 3);
        Assert.Equal(0.3f, GunOf(2).attackSpeed, 3);
    }

    [Fact]
    public void KnockbackPartyPushesHitsFarther()
    {
        Game.Start("knockback");
        Assert.Equal(4f, GunOf(0).knockback);
        Game.Shoot(0, Game.Aim(0, 1));
        Run(0.6f);
        // With knockback raised from 1 to 4, a single hit pushes player 1 past x = -3.5.
        Assert.True(P(1).transform.position.x > -3.5f);
        Game.End();
        Assert.Equal(1f, GunOf(0).knockback);
    }
}
