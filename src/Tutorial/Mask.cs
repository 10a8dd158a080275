/*
 * Returns the three tutorial mask objects, hero, partner and summon, in that fixed order, found
 * under the first tutorial root. Each path must exist, or the gameObject lookup throws.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tutorial
{
    /// <summary>
    /// 遮罩相關類- 等著遮啊遮的 :>
    /// </summary>
    public class Mask
    {
        private string sideHero = "Side/BlackBlock/Hero";
        private string sidePartner = "Side/BlackBlock/Partner";
        private string sideSummon = "Side/BlackBlock/Summon";

        public Mask()
        {

        }

        public List<GameObject> GetMaskGroup()
        {
            List<GameObject> maskObjGroup = new List<GameObject>();

            maskObjGroup.Add(TutorialManager.instance.root[0].Find(sideHero).gameObject);
            maskObjGroup.Add(TutorialManager.instance.root[0].Find(sidePartner).gameObject);
            maskObjGroup.Add(TutorialManager.instance.root[0].Find(sideSummon).gameObject);

            return maskObjGroup;
        }
    }
}
