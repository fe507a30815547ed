/*
 * dims every sprite and line renderer under the current map and hides the map's particle
 * renderers, fading all of it in over 1.2 seconds behind a dark veil sprite while each player gets
 * a pulsing halo. OnStart scans before anything is dimmed, so the dictionaries hold the undimmed
 * colours. OnUpdate rescans every half second of unscaled time to catch pieces built later,
 * recomputing dimmed colours from those saved originals. OnStop writes the saved colours back,
 * re-enables the hidden renderers and destroys the veil and halos.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoundEvents.Events
{
    // the map fades to near black behind a veil; players get a soft halo in
    // their own colour, and the map's glow particles are switched off.
    internal class LightsOut : RoundEvent
    {
        /// <summary>
        /// rgb multiplier at full fade, alpha untouched: a colour of (1, 0.5, 0.2) ends as (0.07,
        /// 0.035, 0.014).
        /// </summary>
        const float Dim = 0.07f;
        /// <summary>
        /// starts fully transparent; its alpha follows fade, up to 0.97.
        /// </summary>
        SpriteRenderer veil;
        float fade;
        float nextScan;
        /// <summary>
        /// keyed by playerID and filled only in OnStart, so a player without an entry is skipped in
        /// OnUpdate and gets no halo.
        /// </summary>
        readonly Dictionary<int, SpriteRenderer> halos = new Dictionary<int, SpriteRenderer>();
        /// <summary>
        /// colour each sprite had when first found; every dimming pass starts from this, so passes
        /// never compound.
        /// </summary>
        readonly Dictionary<SpriteRenderer, Color> mapSprites = new Dictionary<SpriteRenderer, Color>();
        /// <summary>
        /// renderers on the MapParticle sorting layer that were enabled when found and sit under no
        /// Player; only these are toggled and re-enabled.
        /// </summary>
        readonly HashSet<Renderer> glow = new HashSet<Renderer>();
        /// <summary>
        /// start and end colours as first found, kept for the same reason as mapSprites.
        /// </summary>
        readonly Dictionary<LineRenderer, (Color start, Color end)> mapLines = new Dictionary<LineRenderer, (Color start, Color end)>();

        public override string Id { get { return "lightsout"; } }
        public override string Title { get { return "Lights Out"; } }
        public override string Rule { get { return "The map goes dark. Only players and bullets glow."; } }
        public override Color Color { get { return new Color(0.65f, 0.55f, 1f); } }

        protected override void OnStart()
        {
            fade = 0f;
            mapSprites.Clear();
            mapLines.Clear();
            halos.Clear();
            glow.Clear();
            // zero so the first OnUpdate rescans straight away.
            nextScan = 0f;
            // must run before any dimming so the stored colours are the undimmed ones.
            Scan();

            int layer = SortingLayer.NameToID("Background");
            // order 32000 on the Background layer; halos use 32001 so they sort above the veil.
            veil = Visuals.WorldSprite(Visuals.Square, new Color(0.01f, 0.01f, 0.025f, 0f), 32000);
            veil.sortingLayerID = layer;
            Rect view = Util.View();
            veil.transform.position = new Vector3(view.center.x, view.center.y, 5f);
            // twice the view's size around its centre so the veil covers the whole view.
            veil.transform.localScale = new Vector3(view.width * 2f, view.height * 2f, 1f);

            foreach (Player p in Util.Players)
            {
                // clear until OnUpdate gives it the player's colour.
                SpriteRenderer halo = Visuals.WorldSprite(Visuals.Soft, Color.clear, 32001);
                halo.sortingLayerID = layer;
                halos[p.playerID] = halo;
            }

            // the list shows at most six distinct name:type pairs of the hidden renderers.
            Note("dark", string.Format("dimmed {0} map pieces, hid {1} glow effects ({2})", mapSprites.Count, glow.Count,
                string.Join(", ", glow.Select(r => r.name + ":" + r.GetType().Name).Distinct().Take(6))));
        }

        protected override void OnStop()
        {
            foreach (KeyValuePair<SpriteRenderer, Color> kv in mapSprites)
                if (kv.Key != null) kv.Key.color = kv.Value;
            foreach (KeyValuePair<LineRenderer, (Color start, Color end)> kv in mapLines)
            {
                if (kv.Key != null)
                {
                    kv.Key.startColor = kv.Value.start;
                    kv.Key.endColor = kv.Value.end;
                }
            }
            mapSprites.Clear();
            mapLines.Clear();
            // only renderers this event recorded are turned back on.
            foreach (Renderer r in glow)
                if (r != null) r.enabled = true;
            glow.Clear();
            if (veil != null) Object.Destroy(veil.gameObject);
            foreach (SpriteRenderer halo in halos.Values)
                if (halo != null) Object.Destroy(halo.gameObject);
            halos.Clear();
        }

        // picks up map pieces not seen yet, returns how many were new
        int Scan()
        {
            // no current map means nothing to add and 0 is returned.
            Map map = MapManager.instance?.currentMap?.Map;
            if (map == null) return 0;
            int added = 0;
            // true includes inactive children, so pieces switched on later are already stored.
            foreach (SpriteRenderer s in map.GetComponentsInChildren<SpriteRenderer>(true))
            {
                if (s != null && !mapSprites.ContainsKey(s))
                {
                    mapSprites[s] = s.color;
                    added++;
                }
            }
            foreach (LineRenderer l in map.GetComponentsInChildren<LineRenderer>(true))
            {
                // already known lines are skipped so their stored colours stay the originals.
                if (l != null && !mapLines.ContainsKey(l))
                {
                    mapLines[l] = (l.startColor, l.endColor);
                    added++;
                }
            }
            int particles = SortingLayer.NameToID("MapParticle");
            foreach (Renderer r in Object.FindObjectsOfType<Renderer>())
            {
                // HashSet.Add returns false for a renderer already held, so only new ones count
                // toward the total.
                if (r != null && r.enabled && r.sortingLayerID == particles && r.GetComponentInParent<Player>() == null && glow.Add(r))
                    added++;
            }
            return added;
        }

        protected override void OnUpdate(float dt)
        {
            bool fresh = false;
            // unscaled time keeps the rescan going even if the time scale is slowed or zero.
            if (Time.unscaledTime >= nextScan)
            {
                nextScan = Time.unscaledTime + 0.5f;
                int added = Scan();
                if (added > 0)
                {
                    // forces a dimming pass even once fade has reached 1, so newly found pieces go
                    // dark at once.
                    fresh = true;
                    Note("dark+", string.Format("dimmed {0} more map pieces (map built after the event started)", added));
                }
                if (veil != null)
                {
                    Rect view = Util.View();
                    // veil re-centred and re-sized each rescan to follow the current view.
                    veil.transform.position = new Vector3(view.center.x, view.center.y, 5f);
                    veil.transform.localScale = new Vector3(view.width * 2f, view.height * 2f, 1f);
                }
            }

            // colours are rewritten only while fading in or after a rescan found new pieces.
            if (fade < 1f || fresh)
            {
                // fade grows by dt/1.2; with dt 0.3 from 0, fade is 0.25 and k is lerp(1, 0.07,
                // 0.25) = 0.7675.
                fade = Mathf.Clamp01(fade + dt / 1.2f);
                float k = Mathf.Lerp(1f, Dim, fade);
                foreach (KeyValuePair<SpriteRenderer, Color> kv in mapSprites)
                    if (kv.Key != null) kv.Key.color = Darker(kv.Value, k);
                foreach (KeyValuePair<LineRenderer, (Color start, Color end)> kv in mapLines)
                {
                    if (kv.Key != null)
                    {
                        kv.Key.startColor = Darker(kv.Value.start, k);
                        kv.Key.endColor = Darker(kv.Value.end, k);
                    }
                }
                if (veil != null) veil.color = new Color(0.01f, 0.01f, 0.025f, 0.97f * fade);
                foreach (Renderer r in glow)
                    if (r != null) r.enabled = fade < 0.5f;
            }

            foreach (Player p in Util.Players)
            {
                SpriteRenderer halo;
                if (!halos.TryGetValue(p.playerID, out halo) || halo == null) continue;
                Color c = PlayerColor(p);
                // dead players' halos are cleared; live ones reach 0.7 alpha at full fade.
                halo.color = Util.Alive(p) ? new Color(c.r, c.g, c.b, 0.7f * fade) : Color.clear;
                halo.transform.position = new Vector3(p.transform.position.x, p.transform.position.y, 4f);
                // scale swings between 10.4 and 11.6; adding playerID offsets each halo's phase so
                // they don't pulse in step.
                halo.transform.localScale = Vector3.one * (11f + 0.6f * Mathf.Sin(Time.time * 3f + p.playerID));
            }
        }

        static Color Darker(Color c, float k)
        {
            // alpha is kept so transparency is unchanged.
            return new Color(c.r * k, c.g * k, c.b * k, c.a);
        }

        static Color PlayerColor(Player p)
        {
            // any exception from the skin lookup falls back to white.
            try { return PlayerSkinBank.GetPlayerSkinColors(p.teamID).color; }
            catch { return Color.white; }
        }
    }
}
