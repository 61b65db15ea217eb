/*
 * Centers a strip of battleground effect icons by shifting its container, fills one icon slot per
 * effect and hides the rest, then shows only the frame that matches the effect count.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattlegroundEffectStripView : MonoBehaviour
{
    [SerializeField] private Transform offsetContainer;
    [SerializeField] private GameObject[] bgeContainers;
    [SerializeField] private GameObject[] frames;

    public void Init(List<ServiceCombatBattlegroundEffectData> effects)
    {
        Vector3 pos = offsetContainer.localPosition;
        // Moves left 0.45 units for each effect beyond the first, so 3 effects give x = -0.9 while
        // y and z stay the same.
        offsetContainer.localPosition = new Vector3(-0.45f * (effects.Count - 1), pos.y, pos.z);

        // Each effect index addresses bgeContainers directly, so the list must not hold more
        // effects than there are containers.
        for (int ii = 0; ii < effects.Count; ii++)
        {
            bgeContainers[ii].gameObject.SetActive(true);
            var sprite = bgeContainers[ii].transform.Find("Icon").GetComponent<tk2dSprite>();
            Managers.Sprite.LoadSprite<tk2dSprite>(sprite, effects[ii].Asset.assetName, effects[ii].Asset.assetBundleID);
        }

        for (int ii = effects.Count; ii < bgeContainers.Length; ii++)
        {
            bgeContainers[ii].gameObject.SetActive(false);
        }
        
        for (int ii = 0; ii < frames.Length; ii++)
        {          
            // Frame ii shows only when ii + 1 equals the count, so one effect enables frames[0];
            // with zero effects every frame is hidden.
            frames[ii].SetActive(ii + 1 == effects.Count);
        }
    }
}
