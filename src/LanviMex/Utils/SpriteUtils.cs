/*
 * Extension methods set a tk2d sprite by name, falling back when a requested name is missing from
 * a collection. The first two overloads check only the sprite's current collection. The obsolete
 * bundle overloads do the same when bundleID is 0; otherwise they load the bundle and a named
 * sprite collection asynchronously. Before loading, they record bundleID and spriteName on the
 * sprite so a late load callback can detect that a newer request has replaced it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanviMex.Utils
{
    public static class SpriteUtils
    {
        public static void SetSprite(this tk2dBaseSprite obj, string spriteName, string defaultSpriteName)
        {
            // A result of -1 means the name is not in the current collection; defaultSpriteName is
            // then applied without being checked.
            bool value = obj.Collection.GetSpriteIdByName(spriteName, -1) != -1;

           obj.SetSprite(value ? spriteName : defaultSpriteName);
        }

        /// <summary>
        /// The first name in list order that exists wins; if none exist, or the list is empty, the
        /// sprite is left unchanged.
        /// </summary>
        public static void SetSprite(this tk2dBaseSprite obj, List<string> spriteNames)
        {
            for (int i = 0; i < spriteNames.Count; ++i)
            {
                bool value = obj.Collection.GetSpriteIdByName(spriteNames[i], -1) != -1;
                if (value)
                {
                    obj.SetSprite(spriteNames[i]);
                    break;
                }
            }
        }

        [Obsolete("Use SpriteManager.Loadsprite instead.")]
        public static void SetSprite(this tk2dBaseSprite obj, string spriteName, int bundleID, string spriteCollection, Action<tk2dBaseSprite> callback = null)
        {
            // A bundleID of 0 means no loading: a missing name leaves the sprite as it is, but the
            // callback still runs.
            if (bundleID == 0)
            {
                if (obj.Collection.GetSpriteIdByName(spriteName, -1) != -1)
                {
                    obj.SetSprite(spriteName);
                }

                callback?.Invoke(obj);
            }
            else
            {
                if (!Managers.Assets.IsBundleLoaded(bundleID))
                {
                    Managers.Assets.LoadBundle(bundleID);
                }

                // These are set before the load so the callback can compare them; a later call on
                // the same sprite overwrites them, and the earlier callback then returns without
                // changing the sprite or invoking its callback.
                obj.bundleID = bundleID;
                obj.spriteName = spriteName;

                Managers.Assets.LoadAsset<tk2dSpriteCollectionData>(spriteCollection, bundleID, (name, collection) =>
                {
                    // Unity's overloaded equality treats a destroyed object as null, so a sprite
                    // destroyed during loading is skipped.
                    if (obj == null || obj.bundleID != bundleID || obj.spriteName != spriteName)
                    {
                        return;
                    }

                    // A null collection or a missing name skips the change, but the callback still
                    // runs.
                    if (collection != null && collection.GetSpriteIdByName(spriteName, -1) != -1)
                    {
                        obj.SetSprite(collection, spriteName);
                    }

                    callback?.Invoke(obj);
                });
            }
        }

        [Obsolete("Use SpriteManager.Loadsprite instead, and try to avoid specifying a list of fallback sprites by design.")]
        public static void SetSprite(this tk2dBaseSprite obj, List<string> spriteNames, int bundleID, string spriteCollection, Action<tk2dBaseSprite> callback = null)
        {
            if (bundleID == 0)
            {
                foreach (var spriteName in spriteNames)
                {
                    if (obj.Collection.GetSpriteIdByName(spriteName, -1) != -1)
                    {
                        obj.SetSprite(spriteName);
                        break;
                    }
                }

                callback?.Invoke(obj);
            }
            else
            {
                if (!Managers.Assets.IsBundleLoaded(bundleID))
                {
                    Managers.Assets.LoadBundle(bundleID);
                }

                obj.bundleID = bundleID;
                // Only the first name identifies the request, so a later call with the same bundle
                // and the same first name does not cancel this one.
                obj.spriteName = spriteNames[0];

                Managers.Assets.LoadAsset<tk2dSpriteCollectionData>(spriteCollection, bundleID, (name, collection) =>
                {
                    if (obj == null || obj.bundleID != bundleID || obj.spriteName != spriteNames[0])
                    {
                        return;
                    }

                    // The first name in list order that exists in the loaded collection is
                    // applied.
                    foreach (var spriteName in spriteNames)
                    {
                        if (collection != null && collection.GetSpriteIdByName(spriteName, -1) != -1)
                        {
                            obj.SetSprite(collection, spriteName);
                            break;
                        }
                    }

                    callback?.Invoke(obj);
                });
            }
        }
    }
}
