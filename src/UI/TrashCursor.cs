/*
 * Draws a small trash icon under the pointer while the quick-delete key is held in the open
 * inventory. Tick runs with the InventoryGui and hides the icon when quick delete is off, the
 * window is hidden, a field has focus or Alt is up. Otherwise it rebuilds the icon if needed,
 * keeps it last among its siblings and moves it under the pointer. TrashIcons supplies the sprite
 * once: either a PNG embedded in the assembly or a drawn 32 by 32 fallback.
 */
using Brimevel.TabSecret.Configuration;
using Brimevel.TabSecret.Features;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Brimevel.TabSecret.UI
{
    /// <summary>
    /// L'icône de corbeille qui suit le pointeur tant que la touche de suppression rapide est maintenue.
    /// </summary>
    internal static class TrashCursor
    {
        /// <summary>
        /// Icon edge length in local units; preserveAspect keeps the sprite's proportions inside
        /// this square.
        /// </summary>
        private const float Size = 14f;
        private const float OffsetY = 22f;  // décalage sous le pointeur

        private static GameObject _go;
        private static Image _image;

        public static void Tick(InventoryGui gui)
        {
            bool active = gui != null
                && TabSecretSettings.AltTrash.Value
                && InventoryGui.IsVisible() && !InputGuard.IsTyping
                && AltTrash.IsAltHeld();

            if (!active)
            {
                // SetActive is only called on a change, not on every frame.
                if (_go != null && _go.activeSelf)
                {
                    _go.SetActive(false);
                }
                return;
            }

            // le jeu reconstruit l'interface : on reconstruit l'icône avec
            if (_go == null || _go.transform.parent != gui.transform)
            {
                // A destroyed object compares equal to null in Unity, and a parent other than
                // gui.transform means the window was rebuilt; either case makes a new icon.
                Build(gui);
            }
            if (_go == null)
            {
                return;
            }

            if (!_go.activeSelf)
            {
                _go.SetActive(true);
            }
            // The sprite is assigned again if it went missing after Build.
            if (_image.sprite == null)
            {
                _image.sprite = TrashIcons.Get();
            }

            // toujours le dernier enfant, pour être dessiné par-dessus le reste
            var canvas = _go.transform.parent;
            // Later siblings draw over earlier ones, so the icon is moved last whenever something
            // was added after it.
            if (_go.transform.GetSiblingIndex() != canvas.childCount - 1)
            {
                _go.transform.SetAsLastSibling();
            }

            // centré horizontalement, juste sous le pointeur
            float scale = _go.transform.lossyScale.x;
            var pointer = ZInput.pointerPosition;
            // With the top pivot, the icon's top edge sits OffsetY times the scale below the
            // pointer, for example 33 units at scale 1.5.
            _go.transform.position = new Vector3(pointer.x, pointer.y - OffsetY * scale, 0f);
        }

        private static void Build(InventoryGui gui)
        {
            // The old icon, still under its previous parent, is destroyed before a new one is
            // made.
            if (_go != null)
            {
                UnityEngine.Object.Destroy(_go);
            }

            _go = new GameObject("TabSecret_TrashCursor", typeof(RectTransform), typeof(Image));
            _go.transform.SetParent(gui.transform, false);

            var rect = (RectTransform)_go.transform;
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 1f);   // l'ancre est le haut de l'icône, qu'on place sous le pointeur
            rect.sizeDelta = new Vector2(Size, Size);

            _image = _go.GetComponent<Image>();
            _image.preserveAspect = true;
            // Raycasts are off so the icon never takes the click meant for the slot under it.
            _image.raycastTarget = false;
            _image.sprite = TrashIcons.Get();

            // Built hidden; the Tick that called Build turns it on in the same frame.
            _go.SetActive(false);
        }
    }

    internal static class TrashIcons
    {
        private static Sprite _icon;

        public static Sprite Get()
        {
            // Load always returns a sprite, so loading runs only on the first call.
            return _icon ?? (_icon = Load("trash.png", new Color(0.93f, 0.85f, 0.7f)));
        }

        private static Sprite Load(string suffix, Color fallbackColor)
        {
            try
            {
                var assembly = typeof(TrashIcons).Assembly;
                foreach (var resource in assembly.GetManifestResourceNames())
                {
                    // The first resource whose name ends with the suffix, ignoring case, and that
                    // decodes is used; one that fails to decode leads on to the next match.
                    if (!resource.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    using (var stream = assembly.GetManifestResourceStream(resource))
                    using (var memory = new System.IO.MemoryStream())
                    {
                        stream.CopyTo(memory);
                        // The 2 by 2 size is a placeholder; LoadImage resizes the texture to the
                        // PNG.
                        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                        if (LoadPng(texture, memory.ToArray()))
                        {
                            texture.filterMode = FilterMode.Bilinear;
                            // Pivot centred, 100 pixels per unit, the same as the fallback sprite.
                            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
                                new Vector2(0.5f, 0.5f), 100f);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // une ressource manquante n'est pas grave : on dessine l'icône de secours
            }

            // Reached when no resource matches, none decodes, or any step threw.
            return Fallback(fallbackColor);
        }

        /// <summary>ImageConversionModule n'est pas référencé : appel par réflexion.</summary>
        private static bool LoadPng(Texture2D texture, byte[] bytes)
        {
            // Type and method are looked up by name on every call; if either is missing the result
            // is false and the fallback is drawn.
            var imageConversion = Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule");
            var loadImage = imageConversion?.GetMethod("LoadImage", new[] { typeof(Texture2D), typeof(byte[]) });
            return loadImage != null && (bool)loadImage.Invoke(null, new object[] { texture, bytes });
        }

        /// <summary>Icône 32x32 de secours pour quand le PNG manque.</summary>
        private static Sprite Fallback(Color color)
        {
            // Pixels left unset keep the default Color32, which is fully transparent.
            var px = new Color32[32 * 32];
            var c = (Color32)color;

            for (int x = 0; x < 32; x++)
            {
                for (int y = 0; y < 32; y++)
                {
                    bool handle = x >= 23 && x <= 25 && y >= 5 && y <= 26;
                    bool clamp = x >= 26 && x <= 28 && y >= 12 && y <= 19;
                    // The head's y range widens as x grows: at x 3 it is 8 to 23, and at x 22 the
                    // bounds are about 5.7 and 25.3, so y 6 to 25.
                    float dome = (x - 3) * 0.12f;
                    bool head = x >= 3 && x <= 22 && y >= 8f - dome && y <= 23f + dome;
                    // Two one-pixel rows inside the head stay transparent.
                    bool notch = head && (y == 13 || y == 18) && x >= 6 && x <= 19;
                    if ((handle || clamp || head) && !notch)
                    {
                        px[x * 32 + y] = c;
                    }
                }
            }

            var texture = new Texture2D(32, 32, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear };
            texture.SetPixels32(px);
            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 100f);
        }
    }
}
