/*
 * Builds the shared look of the round events: generated sprites, one sprite material, a persistent
 * screen canvas, and factories for UI text, dots, world labels and world sprites, all on the last
 * sorting layer at high orders. Font, material, sprites and canvas are created lazily on first
 * access and cached in static fields, so later calls reuse them. Burst pairs WorldSprite with a
 * coroutine that grows and fades a disc before destroying it. Banner puts a three-line
 * announcement on that canvas, keeps one instance at a time, and animates it from a pop-in down to
 * a smaller, lower resting place.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoundEvents
{
    /// <summary>
    /// One shared set of visuals so every event looks the same and nothing is copy-pasted.
    /// Everything we render lives on the TOP sorting layer with a high sorting order,
    /// so it is drawn above players, weapons and projectiles.
    /// </summary>
    static class Visuals
    {
        static TMP_FontAsset font;
        public static TMP_FontAsset Font
        {
            get
            {
                // Takes the font of the first loaded TextMeshProUGUI that has one, otherwise any
                // loaded TMP_FontAsset. The result can still be null, which is why Text and
                // WorldText check before assigning it, and a null result is looked up again on the
                // next access.
                if (font == null)
                    font = Resources.FindObjectsOfTypeAll<TextMeshProUGUI>().Select(t => t.font).FirstOrDefault(f => f != null)
                        ?? Resources.FindObjectsOfTypeAll<TMP_FontAsset>().FirstOrDefault();
                return font;
            }
        }

        public static int TopLayer
        {
            // The last entry of SortingLayer.layers is the one drawn on top; with no layers, id 0
            // is used.
            get { var ls = SortingLayer.layers; return ls.Length == 0 ? 0 : ls[ls.Length - 1].id; }
        }

        static Sprite circle, square;
        static Material spriteMat;
        /// <summary>
        /// Shader.Find runs only until the material has been made once.
        /// </summary>
        public static Material SpriteMat => spriteMat != null ? spriteMat : (spriteMat = new Material(Shader.Find("Sprites/Default")));

        /// <summary>Soft-edged disc.</summary>
        public static Sprite Circle
        {
            get
            {
                if (circle != null)
                    return circle;
                var tex = new Texture2D(128, 128, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
                var px = new Color[128 * 128];
                for (int y = 0; y < 128; y++)
                    for (int x = 0; x < 128; x++)
                    {
                        // d is the distance from the centre measured in radii. The alpha (1 - d) *
                        // 20 stays 1 up to d = .95 and falls to 0 at the edge, so only the outer
                        // 5% (about 3 pixels) is soft; for example, d = .975 gives .5. Corners
                        // beyond d = 1 clamp to 0.
                        float d = Vector2.Distance(new Vector2(x + .5f, y + .5f), new Vector2(64, 64)) / 64f;
                        px[y * 128 + x] = new Color(1, 1, 1, Mathf.Clamp01((1 - d) * 20f));
                    }
                tex.SetPixels(px);
                tex.Apply();
                // At 128 pixels per unit the disc is one world unit across, so callers size it
                // through localScale.
                return circle = Sprite.Create(tex, new Rect(0, 0, 128, 128), new Vector2(.5f, .5f), 128);
            }
        }

        /// <summary>Disc with quadratic falloff: a cheap fake light.</summary>
        static Sprite soft;
        public static Sprite Soft
        {
            get
            {
                if (soft != null)
                    return soft;
                var tex = new Texture2D(128, 128, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
                var px = new Color[128 * 128];
                for (int y = 0; y < 128; y++)
                    for (int x = 0; x < 128; x++)
                    {
                        float d = Mathf.Clamp01(Vector2.Distance(new Vector2(x + .5f, y + .5f), new Vector2(64, 64)) / 64f);
                        // Alpha is 1 at the centre, .25 at half radius and 0 from the edge
                        // outward, a much broader falloff than Circle.
                        float f = (1 - d) * (1 - d);
                        px[y * 128 + x] = new Color(1, 1, 1, f);
                    }
                tex.SetPixels(px);
                tex.Apply();
                return soft = Sprite.Create(tex, new Rect(0, 0, 128, 128), new Vector2(.5f, .5f), 128);
            }
        }

        public static Sprite Square
        {
            get
            {
                if (square != null)
                    return square;
                var tex = new Texture2D(4, 4, TextureFormat.RGBA32, false);
                tex.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray());
                tex.Apply();
                // Four pixels at four per unit give a plain white square one unit across, tinted
                // through the renderer colour.
                return square = Sprite.Create(tex, new Rect(0, 0, 4, 4), new Vector2(.5f, .5f), 4f);
            }
        }

        static Canvas canvas;
        /// <summary>Screen-space canvas bound to the main camera when there is one, falling back to an overlay.</summary>
        public static Canvas Canvas
        {
            get
            {
                var cam = MainCam.instance != null ? MainCam.instance.cam : Camera.main;
                // The cached canvas survives scene loads through DontDestroyOnLoad, so it is
                // reused rather than rebuilt.
                if (canvas != null)
                {
                    if (canvas.worldCamera != cam && cam != null) canvas.worldCamera = cam;   // rebind when the cam object is rebuilt
                    return canvas;
                }
                var go = new GameObject("RoundEventsCanvas");
                Object.DontDestroyOnLoad(go);
                canvas = go.AddComponent<Canvas>();
                // Camera mode needs a camera; without one the canvas is built as an overlay
                // instead.
                canvas.renderMode = cam != null ? RenderMode.ScreenSpaceCamera : RenderMode.ScreenSpaceOverlay;
                canvas.worldCamera = cam;
                canvas.planeDistance = 5;
                canvas.sortingLayerID = TopLayer;
                canvas.sortingOrder = 30000;
                var scaler = go.AddComponent<CanvasScaler>();
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.referenceResolution = new Vector2(1920, 1080);
                // Matching height fully scales the UI by screen height against 1080, so sizes and
                // positions passed to Text and Dot are in 1080p pixels.
                scaler.matchWidthOrHeight = 1f;
                return canvas;
            }
        }

        public static TextMeshProUGUI Text(Transform parent, string s, float size, Color c, Vector2 anchor, Vector2 pos)
        {
            var go = new GameObject("text", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var t = go.AddComponent<TextMeshProUGUI>();
            if (Font != null) t.font = Font;
            t.text = s;
            t.fontSize = size;
            t.color = c;
            t.alignment = TextAlignmentOptions.Center;
            t.enableWordWrapping = false;
            t.raycastTarget = false;
            t.fontStyle = FontStyles.Bold;
            var rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = anchor;
            rt.pivot = new Vector2(.5f, .5f);
            // Wide box, Center-aligned, so the middle of the string stays on the anchor however long it is.
            rt.sizeDelta = new Vector2(1600, size * 1.4f);
            rt.anchoredPosition = pos;
            return t;
        }

        public static Image Dot(Transform parent, float size, Color c, Vector2 anchor, Vector2 pos)
        {
            var go = new GameObject("dot", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var img = go.AddComponent<Image>();
            img.sprite = Circle;
            img.color = c;
            img.raycastTarget = false;
            var rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = anchor;
            // Size is in canvas units, and Circle's thin soft edge keeps the dot round at any
            // size.
            rt.sizeDelta = new Vector2(size, size);
            rt.anchoredPosition = pos;
            return img;
        }

        /// <summary>A text label placed in the world.</summary>
        public static TextMeshPro WorldText(string s, float size, Color c)
        {
            var go = new GameObject("RoundEventsLabel");
            // The label is left unparented at the origin; nothing here positions or destroys it.
            var t = go.AddComponent<TextMeshPro>();
            if (Font != null) t.font = Font;
            t.text = s;
            t.fontSize = size;
            t.color = c;
            t.alignment = TextAlignmentOptions.Center;
            t.enableWordWrapping = false;
            t.fontStyle = FontStyles.Bold;
            t.sortingLayerID = TopLayer;
            t.sortingOrder = 30000;
            return t;
        }

        /// <summary>World-space sprite on the top sorting layer, above every player/bullet draw.</summary>
        public static SpriteRenderer WorldSprite(Sprite s, Color c, int order = 30000)
        {
            var sr = new GameObject("RoundEventsSprite").AddComponent<SpriteRenderer>();
            sr.sprite = s;
            sr.color = c;
            sr.sortingLayerID = TopLayer;
            sr.sortingOrder = order;
            sr.material = SpriteMat;
            return sr;
        }

        public static void Burst(Vector3 pos, Color c, float size = 6f, float time = .35f)
        {
            var sr = WorldSprite(Circle, c);
            sr.transform.position = new Vector3(pos.x, pos.y, 0f);
            // The coroutine runs on Director.Instance, so Burst needs that instance to exist.
            Director.Instance.StartCoroutine(BurstRoutine(sr, size, time));
        }

        static IEnumerator BurstRoutine(SpriteRenderer r, float size, float time)
        {
            var c = r.color;
            // The loop stops early if the renderer is destroyed elsewhere. t advances by scaled
            // delta time, so the effect follows game time.
            for (float t = 0; t < time && r != null; t += Time.deltaTime)
            {
                float k = t / time;
                // Scale grows from 30% to full size along the square root of progress, so it
                // expands fast at first. With ClosingRing's size 2.5 and time .2, it starts at .75
                // and reaches 1.625 at k = .25, while alpha fades linearly to 0.
                r.transform.localScale = Vector3.one * Mathf.Lerp(size * .3f, size, Mathf.Sqrt(k));
                r.color = new Color(c.r, c.g, c.b, c.a * (1f - k));
                yield return null;
            }
            if (r != null) Object.Destroy(r.gameObject);
        }
    }

    /// <summary>The centred announcement. Pops in, draws attention, then the whole thing shrinks and moves down out of the way as the persistent hint.</summary>
    class Banner : MonoBehaviour
    {
        /// <summary>
        /// Only one banner exists at a time; Show destroys the previous one before building the
        /// next.
        /// </summary>
        static Banner current;
        TextMeshProUGUI head, sub, tagLine;
        CanvasGroup group;
        float t;

        public static void Show(string title, string rule, Color c)
        {
            if (current != null) Destroy(current.gameObject);
            var go = new GameObject("RoundEventsBanner", typeof(RectTransform));
            go.transform.SetParent(Visuals.Canvas.transform, false);
            var rt = (RectTransform)go.transform;
            // The banner is stretched over the whole canvas so that children anchored at .5,.5 sit
            // at screen centre.
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = rt.offsetMax = Vector2.zero;
            current = go.AddComponent<Banner>();
            current.Build(title, rule, c);
        }

        public static void Hide()
        {
            if (current != null) Destroy(current.gameObject);
        }

        public static bool Showing => current != null;

        void Build(string title, string rule, Color c)
        {
            group = gameObject.AddComponent<CanvasGroup>();
            // The group sets alpha for all three labels at once and does not block input.
            group.blocksRaycasts = false;

            tagLine = Visuals.Text(transform, "ROUND EVENT", 34f, new Color(1, 1, 1, .85f), new Vector2(.5f, .5f), new Vector2(0, 110));
            tagLine.characterSpacing = 18f;

            head = Visuals.Text(transform, title.ToUpperInvariant(), 130f, c, new Vector2(.5f, .5f), new Vector2(0, 20));
            head.outlineWidth = .12f;
            head.outlineColor = new Color32(0, 0, 0, 200);

            sub = Visuals.Text(transform, rule, 46f, Color.white, new Vector2(.5f, .5f), new Vector2(0, -70));
            sub.outlineWidth = .15f;
            sub.outlineColor = new Color32(0, 0, 0, 220);
        }

        void Update()
        {
            // Unscaled time keeps the animation running when the game's time scale changes.
            t += Time.unscaledDeltaTime;
            const float keep = 3.2f;
            float pop = Mathf.Clamp01(t / .25f);
            if (t < keep)
            {
                // For the first .25 s the scale eases from 1.75 down to 1 as 1 + .75 * (1 -
                // pop)^2, giving 1.1875 at t = .125, while alpha fades in with pop.
                transform.localScale = Vector3.one * (1f + .25f * (1f - pop) * (1f - pop) * 3f * (pop < 1 ? 1 : 0));
                group.alpha = pop;
                ((RectTransform)transform).anchoredPosition = Vector2.zero;
                return;
            }
            // Hand over to the persistent hint: shrink and drift down, fading the tag line out.
            float k = Mathf.Clamp01((t - keep) / .4f);
            // Over the .4 s after 3.2 s, the banner shrinks to 38%, moves 470 units down and dims
            // to .9. From 3.6 s on these values hold, and the banner stays until Hide or the next
            // Show destroys it.
            transform.localScale = Vector3.one * Mathf.Lerp(1f, .38f, k);
            ((RectTransform)transform).anchoredPosition = new Vector2(0, Mathf.Lerp(0, -470, k));
            group.alpha = Mathf.Lerp(1f, .9f, k);
            tagLine.alpha = 1f - k;
        }
    }
}
