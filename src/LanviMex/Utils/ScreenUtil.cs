/*
 * Static Unity helpers, most of them extension methods: scaling coordinates from a 1024x768
 * reference to the screen, wrapping strings by word, picking objects by raycast, converting screen
 * points to world or local positions, setting layers and sorting recursively, downloading an
 * image, playing Spine animations, swapping shaders and showing countdown text. customMaterials is
 * the one shared state: SetShader fills it and ClearCustomMaterials empties it.
 */
using System;
using TMPro;
using Spine;
using Spine.Unity;
using LanviMex;
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;



namespace LanviMex.Utils
{
    public static class ScreenUtil
    {
        /// <summary>
        /// Source resolution for the one-argument ScaleCoords; it is a public field that is not
        /// readonly, so assigning it changes all later scaling.
        /// </summary>
        public static Vector2 NATIVE_RESOLUTION = new Vector2(1024.0f, 768.0f);
        /// <summary>
        /// Maps a shader name to a table from a source material to its counterpart that uses that
        /// shader.
        /// </summary>
        private static Dictionary<string, Dictionary<Material, Material>> customMaterials = new Dictionary<string, Dictionary<Material, Material>>();

        public static Vector2 ScaleCoords(this Vector2 coords)
        {
            return coords.ScaleCoords(NATIVE_RESOLUTION, new Vector2(Screen.width, Screen.height), false, false);
        }

        /// <summary>
        /// Scales each axis by scaledSize / origSize and can then mirror it within scaledSize.
        /// Example: (100, 100) from 1024x768 to 2048x1536 gives (200, 200), and with invertY the y
        /// becomes 1536 - 200 = 1336.
        /// </summary>
        public static Vector2 ScaleCoords(this Vector2 coords, Vector2 origSize, Vector2 scaledSize, bool invertX, bool invertY)
        {
            Vector2 rtn = coords;

            float scaleX = scaledSize.x / origSize.x;
            float scaleY = scaledSize.y / origSize.y;

            rtn.x = coords.x * scaleX;
            rtn.y = coords.y * scaleY;

            if (invertX)
                rtn.x = scaledSize.x - rtn.x;

            if (invertY)
                rtn.y = scaledSize.y - rtn.y;

            return rtn;
        }

        /// <summary>
        /// c is the number of characters allowed per line. A newline goes in before a word only
        /// once the letters counted on the line reach c, so a line can run past c. Spaces are not
        /// counted, and every word, the last one too, gets a trailing space. Example: c = 5 and "ab
        /// cde fg" gives "ab cde \nfg ".
        /// </summary>
        public static string FormatToWidth(this string source, float charWidth, float lineWidth)
        {
            if (string.IsNullOrEmpty(source))
                return string.Empty;

            int c = Mathf.FloorToInt(lineWidth / charWidth);
            // Splitting on single spaces turns a run of spaces into empty words, and each of those
            // still adds a space.
            var words = source.Split(" ".ToCharArray());
            var rtn = string.Empty;
            int lineWidthLeft = 0;

            for (int ii = 0; ii < words.Length; ii++)
            {
                if (lineWidthLeft >= c)
                {
                    rtn += "\n";
                    lineWidthLeft = 0;
                }

                rtn += words[ii].Trim() + " ";
                lineWidthLeft += words[ii].Trim().Length;
            }

            return rtn;
        }

        public static Vector3 ToWholeVector(this Vector3 position)
        {
            // Mathf.RoundToInt rounds halves to the even integer, so 2.5 becomes 2 and 3.5 becomes
            // 4.
            return new Vector3(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.y), Mathf.RoundToInt(position.z));
        }

        /// <summary>
        /// Casts through every collider on the ray from screenPos and returns the nearest hit that
        /// carries a T. Camera.main is used when no camera is given.
        /// </summary>
        public static T PickComponent<T>(Vector2 screenPos, Camera camera = null, bool topHit = false) where T : MonoBehaviour
        {
            if (camera == null)
                camera = Camera.main;
            Ray ray = camera.ScreenPointToRay(screenPos);
            RaycastHit[] hits = Physics.RaycastAll(ray);
            // Hits are in ascending distance, so the first T found stays the result, because a
            // later hit can never be closer.
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            int i = 0;
            T component = null;
            T nearest = null;
            float nearestDistance = -1f;
            for (; i < hits.Length; i++)
            {
                RaycastHit hit = hits[i];
                component = hit.collider.GetComponent<T>();
                if ((component != null) && ((nearestDistance < 0f) || (nearestDistance > hit.distance)))
                {
                    nearest = component;
                    nearestDistance = hit.distance;
                }
                // With topHit, only the nearest hit is examined, even if it had no T.
                if (topHit)
                {
                    break;
                }
            }
            return nearest;
        }


        /// <summary>
        /// True only when a collider on the ray sits on container itself; colliders on its children
        /// don't count. With topHit only the nearest hit is checked.
        /// </summary>
        public static bool IsOverContainer(this GameObject container, Vector2 screenPos, bool topHit = false, Camera camera = null)
        {
            if (camera == null)
                camera = Camera.main;

            Ray ray = camera.ScreenPointToRay(screenPos);

            RaycastHit[] hits = Physics.RaycastAll(ray);
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

            for (int i = 0; i < hits.Length; i++)
            {
                if (topHit && i > 0)
                    break;

                RaycastHit hit = hits[i];
                if (hit.collider.gameObject == container)
                    return true;
            }

            return false;
        }


        public static Vector3 ToWorldPos(this Vector2 screenPos, float z = 0)
        {
            Ray ray = Camera.main.ScreenPointToRay(screenPos);
            // Solves origin.z + dist * direction.z = z to reach the plane at depth z. Example:
            // origin z -10, direction z 1 and z 0 give dist 10.
            float dist = -(ray.origin.z - z) / ray.direction.z;
            Vector3 newPos = ray.GetPoint(dist);

            return newPos;
        }


        /// <summary>
        /// Goes along the ray as far as the camera is from obj, so the point lies on a sphere
        /// around the camera rather than on obj's plane, and then turns it into obj's local space.
        /// Camera order: the argument, then tk2d's UI camera for obj, then Camera.main.
        /// </summary>
        public static Vector3 ScreenToLocalPos(this Transform obj, Vector2 screenPos, Camera camera = null)
        {
            if (camera == null)
                camera = tk2dUIManager.Instance.GetUICameraForControl(obj.gameObject);
            if (camera == null)
                camera = Camera.main;
            float dist = Vector3.Distance(camera.transform.position, obj.position);

            Ray ray = camera.ScreenPointToRay(screenPos);
            Vector3 pos = ray.GetPoint(dist);

            return obj.InverseTransformPoint(pos);
        }

        public static void SetLayer(this GameObject obj, string layerName, bool withChildren = false)
        {
            int layer = LayerMask.NameToLayer(layerName);
            SetLayer(obj, layer, withChildren);
        }

        /// <summary>
        /// A null object is ignored; withChildren walks the whole hierarchy beneath it.
        /// </summary>
        public static void SetLayer(this GameObject obj, int layerID, bool withChildren = false)
        {
            if (obj == null)
                return;

            obj.layer = layerID;

            if (withChildren)
            {
                foreach (Transform child in obj.transform)
                {
                    SetLayer(child.gameObject, layerID, withChildren);
                }
            }
        }

        public static void SetSortingLayer(this GameObject obj, string layerName, bool withChildren = false)
        {
            // A Renderer takes precedence; TextMeshPro is checked only when there is no Renderer.
            var renderer = obj.GetComponent<Renderer>();
            if (renderer != null)
            {
                renderer.sortingLayerName = layerName;
            }
            else
            {
                var text = obj.GetComponent<TextMeshPro>();
                if (text != null)
                {
                    text.sortingLayerID = SortingLayer.NameToID(layerName);
                }
            }

            if (withChildren)
            {
                foreach (Transform child in obj.transform)
                {
                    SetSortingLayer(child.gameObject, layerName, withChildren);
                }
            }
        }

        /// <summary>
        /// Depth-first search for the first sorting layer on obj or its descendants. Children are
        /// searched with a null default, so not finding one passes up as null and the caller's def
        /// is returned only at the top level.
        /// </summary>
        public static string GetSortingLayer(this GameObject obj, string def = "Default")
        {
            var renderer = obj.GetComponent<Renderer>();
            if (renderer != null)
                return renderer.sortingLayerName;

            var text = obj.GetComponent<TextMeshPro>();
            if (text != null)
                return SortingLayer.IDToName(text.sortingLayerID);

            foreach (Transform child in obj.transform)
            {
                var name = GetSortingLayer(child.gameObject, null);
                if (name != null)
                    return name;
            }

            return def;
        }

        /// <summary>
        /// Returns the last order it assigned. With incrementChildren each child gets one more than
        /// the value returned for the subtree before it, so siblings' subtrees never overlap.
        /// Example: order 5 on a root with two leaf children sets 6 and 7 and returns 7; without
        /// incrementing, all get 5.
        /// </summary>
        public static int SetSortingOrder(this GameObject obj, int order, bool withChildren = false, bool incrementChildren = false)
        {
            var renderer = obj.GetComponent<Renderer>();
            if (renderer != null)
            {
                renderer.sortingOrder = order;
            }
            else
            {
                var text = obj.GetComponent<TextMeshPro>();
                if (text != null)
                {
                    text.sortingOrder = order;
                }
            }

            int rtn = order;

            if (withChildren)
            {
                foreach (Transform child in obj.transform)
                {
                    if (incrementChildren)
                        rtn++;

                    rtn = SetSortingOrder(child.gameObject, rtn, withChildren, incrementChildren);
                }
            }
                        
            return rtn;
        }

        /// <summary>
        /// Coroutine that must be started with StartCoroutine. After the download it loads the
        /// bytes into the 1x1 texture, builds a sprite with a centered pivot, resets the tint to
        /// white and then calls callback.
        /// </summary>
        public static IEnumerator WWWDownloadImage(this SpriteRenderer image, string url, Action callback = null)
        {
                var texture = new Texture2D(1, 1);
                WWW www = new WWW(url);

                yield return www;

                www.LoadImageIntoTexture(texture);
            
                var sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));

                image.sprite = sprite;
                image.color = Color.white;

                if (callback != null)
                    callback();
        }


        public static bool HasAnimation(this Spine.AnimationState state, string animName)
        {
            return state.Data.SkeletonData.FindAnimation(animName) != null;
        }

        /// <summary>
        /// Falls back to the component's AnimationName when no name is given or the name is
        /// unknown. It plays once without looping on trackIndex and finishes when that track entry
        /// completes.
        /// </summary>
        public static IEnumerator Play(this SkeletonAnimation obj, string animName = null, int trackIndex = 0)
        {
            if ((animName == null) || !obj.state.HasAnimation(animName))
                animName = obj.AnimationName;

            var animTracker = obj.state.SetAnimation(trackIndex, animName, false);

            yield return new WaitForSpineAnimationComplete(animTracker);
        }


        public static void ClearCustomMaterials()
        {
            // Drops only the references; the copied materials are not destroyed here, and later
            // swaps make new copies.
            customMaterials.Clear();
        }

        public static void SetGreyShader(this Renderer renderer)
        {
            renderer.SetShader("tk2d/BlendVertexColor_greyscale");
        }

        public static void SetAdditiveShader(this Renderer renderer)
        {
            renderer.SetShader("tk2d/AdditiveVertexColor2");
        }

        public static void SetBlendShader(this Renderer renderer)
        {
            renderer.SetShader("tk2d/BlendVertexColor");
        }

        /// <summary>
        /// Swaps the renderer to a copy of its shared material that uses shaderName. Copies are
        /// cached so renderers that share a material also share one copy.
        /// </summary>
        public static void SetShader(this Renderer renderer, string shaderName)
        {
            if (renderer.sharedMaterial == null)
            {
                Debug.LogWarning("Can't set shader: missing material in " + renderer.gameObject.name, renderer);
                return;
            }

            // Nothing happens when the material already uses this shader.
            if (renderer.sharedMaterial.shader.name == shaderName)
                return;

            var origShaderName = renderer.sharedMaterial.shader.name;

            if (!customMaterials.ContainsKey(origShaderName))
                customMaterials.Add(origShaderName, new Dictionary<Material, Material>());

            if (!customMaterials.ContainsKey(shaderName))
                customMaterials.Add(shaderName, new Dictionary<Material, Material>());

            Material mat;
            if (customMaterials[shaderName].ContainsKey(renderer.sharedMaterial))
            {
                mat = customMaterials[shaderName][renderer.sharedMaterial];
            }
            else
            {
                // The first request for this material and shader makes the copy, and Shader.Find
                // sets its shader.
                mat = UnityEngine.Object.Instantiate(renderer.sharedMaterial);
                mat.shader = Shader.Find(shaderName);
                customMaterials[shaderName][renderer.sharedMaterial] = mat;
            }

            // Stores the reverse link under the original shader name. Example: material M with
            // shader A swapped to B makes M', storing [B][M] = M' and [A][M'] = M, so a later
            // SetShader(A) on the renderer gets M back instead of a new copy.
            if (!customMaterials[origShaderName].ContainsKey(mat))
            {
                customMaterials[origShaderName][mat] = renderer.sharedMaterial;
            }

            renderer.material = mat;
        }

        /// <summary>
        /// Writes timeRemaining, in seconds, as text. It shows day counts when at least a day is
        /// left and HH:MM:SS otherwise, adds prefix and a space when one is given, and tints red
        /// under 2 hours, yellow under 12 and white otherwise, always keeping the text's alpha.
        /// </summary>
        public static void ShowCountdown(this TextMeshPro TimerText, long timeRemaining, string expiredText = "", string prefix = "", bool longFormat = true, bool useColor = true)
        {
            // Zero or negative time shows expiredText in red and leaves out the prefix.
            if (timeRemaining <= 0)
            {
                TimerText.color = useColor ? new Color(Color.red.r, Color.red.g, Color.red.b, TimerText.color.a) : TimerText.color;
                TimerText.text = expiredText;
            }
            else
            {
                TimeSpan timeSpan = TimeSpan.FromSeconds(timeRemaining);

                if (timeSpan.Days == 0 && timeSpan.Hours == 0 && timeSpan.Minutes == 0 && timeSpan.Seconds == 0)
                {
                    TimerText.text = expiredText;
                }
                else
                {
                    if (timeSpan.Days > 0)
                    {
                        string str = string.Empty;

                        if (timeSpan.Hours == 0)
                        {
                            string singular = longFormat ? "{0} day left" : "{0} day";
                            string plural = longFormat ? "{0} days left" : "{0} days";

                            // Only whole-day strings go through LocalizeUI. Example: 1 day gives
                            // "1 day left", while 2 days 3 hours gives "2d 3h left", which is not
                            // localized.
                            str = LocalizationUtil.LocalizeUI(timeSpan.Days == 1 ? singular : plural, null);
                        }
                        else
                        {
                            str = longFormat ? "{0}d {1}h left" : "{0}d {1}h";
                        }

                        TimerText.text = string.Format(str, timeSpan.Days, timeSpan.Hours);
                    }
                    else
                    {
                        // Example: 3725 seconds shows "01:02:05".
                        TimerText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
                    }

                    TimerText.text = string.IsNullOrEmpty(prefix) ? TimerText.text : prefix + " " + TimerText.text;
                }

                // Example: 7200 seconds is exactly 2 hours and turns yellow, while 7199 turns red.
                if (timeSpan.Days < 1 && timeSpan.Hours < 12)
                {
                    if (timeSpan.Hours < 2)
                    {
                        TimerText.color = useColor ? new Color(Color.red.r, Color.red.g, Color.red.b, TimerText.color.a) : TimerText.color;
                    }
                    else
                    {
                        TimerText.color = useColor ? new Color(Color.yellow.r, Color.yellow.g, Color.yellow.b, TimerText.color.a) : TimerText.color;
                    }
                }
                else
                {
                    TimerText.color = useColor ? new Color(Color.white.r, Color.white.g, Color.white.b, TimerText.color.a) : TimerText.color;
                }
            }
        }

    }

}
