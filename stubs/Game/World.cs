// Stand-in for the game's world (global namespace): cards, the map, the camera, team colours and
// the time scale, and the scene builder that the start and the tests share. The game itself can't
// be had here.
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnboundLib.Utils;
using UnityEngine;

public class CardInfo : MonoBehaviour
{
    public string cardName;
}

public class CardChoice
{
    public static CardChoice instance;
    public CardInfo[] cards = new CardInfo[0];
}

public class Map : MonoBehaviour { }

public class MapWrapper
{
    public Map Map;
}

public class MapManager
{
    public static MapManager instance;
    public MapWrapper currentMap;
}

public class MainCam : MonoBehaviour
{
    public static MainCam instance;
    public Camera cam;
    void Awake() => instance = this;
}

public class PlayerSkin
{
    public Color color;
}

public static class PlayerSkinBank
{
    static readonly Color[] teams = { new Color(1f, 0.5f, 0.2f), new Color(0.3f, 0.6f, 1f), new Color(1f, 0.3f, 0.3f), new Color(0.4f, 0.9f, 0.4f) };
    /// <summary>One colour per team.</summary>
    public static PlayerSkin GetPlayerSkinColors(int team) => new PlayerSkin { color = teams[team % teams.Length] };
}

public static class TimeHandler
{
    public static float timeScale = 1f;
}

/// <summary>
/// Builds the fight's scene: a camera, a map (floor, ceiling, a low wall in the middle and the
/// side walls, with a line under the map and a glow on MapParticle), players with guns on their
/// spawn spots, and the card list.
/// </summary>
public static class GameScene
{
    static readonly float[] SpawnX = { -12f, -6f, 12f, 18f };
    public static readonly List<Vector2> Spawns = new List<Vector2>();

    /// <summary>Up to four players; the first two stand left of the wall.</summary>
    public static void Build(int players = 3)
    {
        Object.UnloadScene();
        var camera = new GameObject("Main Camera").AddComponent<Camera>();
        camera.orthographicSize = 20f;
        camera.gameObject.AddComponent<MainCam>().cam = camera;

        var map = new GameObject("Map").AddComponent<Map>();
        MapManager.instance = new MapManager { currentMap = new MapWrapper { Map = map } };
        Box(map, "Floor", new Vector2(0f, -11f), new Vector2(64f, 2f));
        Box(map, "Ceiling", new Vector2(0f, 13f), new Vector2(64f, 2f));
        Box(map, "Wall", new Vector2(0f, -7f), new Vector2(2f, 6f));
        Box(map, "Left", new Vector2(-31f, 1f), new Vector2(2f, 26f));
        Box(map, "Right", new Vector2(31f, 1f), new Vector2(2f, 26f));
        var line = Child(map.transform, "Outline").AddComponent<LineRenderer>();
        line.positionCount = 2;
        line.SetPosition(0, new Vector3(-30f, -12f, 0f));
        line.SetPosition(1, new Vector3(30f, -12f, 0f));
        Child(map.transform, "Glow").AddComponent<SpriteRenderer>().sortingLayerID = SortingLayer.NameToID("MapParticle");

        PlayerManager.instance = new PlayerManager();
        Spawns.Clear();
        for (int i = 0; i < players; i++)
        {
            Spawns.Add(new Vector2(SpawnX[i], -9f));
            PlayerManager.instance.players.Add(NewPlayer(i));
        }
        Respawn();

        CardChoice.instance = new CardChoice();
        CardManager.cards.Clear();
        var explosion = new GameObject("Explosion");
        explosion.AddComponent<Explosion>();
        var explosive = Card("Explosive Bullet");
        explosive.GetComponent<Gun>().objectsToSpawn = new[] { new ObjectsToSpawn { effect = explosion } };
        explosion.transform.SetParent(explosive.transform);
        Card("Shoot Hat");
        Card("Big Bullet");
    }

    /// <summary>Every player back to full health, alive, on their spawn spot and still.</summary>
    public static void Respawn()
    {
        foreach (var p in PlayerManager.instance.players)
        {
            p.data.health = p.data.maxHealth;
            p.data.dead = false;
            p.data.isPlaying = true;
            p.transform.position = Spawns[p.playerID];
            p.data.playerVel.velocity = Vector2.zero;
        }
    }

    static GameObject Child(Transform parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        return go;
    }

    static void Box(Map map, string name, Vector2 at, Vector2 size)
    {
        var go = Child(map.transform, name);
        go.transform.position = at;
        go.AddComponent<BoxCollider2D>().size = size;
        go.AddComponent<SpriteRenderer>().color = new Color(0.6f, 0.6f, 0.65f);
    }

    static Player NewPlayer(int id)
    {
        var go = new GameObject("Player " + id) { layer = 8 };
        var player = go.AddComponent<Player>();
        player.playerID = player.teamID = id;
        var data = player.data = go.AddComponent<CharacterData>();
        data.view = go.AddComponent<PhotonView>();
        data.healthHandler = go.AddComponent<HealthHandler>();
        data.playerVel = go.AddComponent<PlayerVelocity>();
        go.AddComponent<Gravity>();
        go.AddComponent<PlayerJump>();
        go.AddComponent<PlayerCollision>();
        data.input = go.AddComponent<GeneralInput>();
        data.stats = go.AddComponent<CharacterStatModifiers>();
        var gun = Child(go.transform, "Gun");
        data.weaponHandler = go.AddComponent<WeaponHandler>();
        data.weaponHandler.gun = gun.AddComponent<Gun>();
        gun.AddComponent<GunAmmo>();
        return player;
    }

    static CardInfo Card(string name)
    {
        var card = new GameObject(name).AddComponent<CardInfo>();
        card.cardName = name;
        card.gameObject.AddComponent<Gun>();
        CardChoice.instance.cards = CardChoice.instance.cards.Append(card).ToArray();
        CardManager.cards[name] = new Card { cardInfo = card };
        return card;
    }
}
