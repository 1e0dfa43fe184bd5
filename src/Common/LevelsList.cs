/*
 * Keeps an inspector-edited list of level records and decides whether a level id is playable: a
 * level whose product id is "FREE" always is, any other only when the AppStoreKit singleton
 * reports that product as purchased, and an id with no record, or a null list, is not.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static Playground.PlayArea;

namespace Common
{
    public class LevelsList : valdetix.MonoBehaviourExtend
    {
        [Serializable]
        public class LevelInfo
        {
            public string Name;
            public int LevelId;
            public int PlayersCount;
            public IslandType IslandType;
            public string PlaygroundProductId;
            public Color BgColor;
        }
        
        [SerializeField]
        private Color _greenIslandBgColor;

        [SerializeField]
        private Color _frozenLakeBgColor;

        [SerializeField]
        private Color _volcanoBgColor;

        [SerializeField]
        private List<LevelInfo> _infoList;

        public List<LevelInfo> InfoList
        {
            get
            {
                return _infoList;
            }
        }

        public bool IsLevelAvailable(int levelId)
        {
            if (_infoList == null) return false;
            // List.Find returns the first record with that id, so among duplicate ids only the
            // first counts, and it returns null when none matches.
            var found = _infoList.Find(x => x.LevelId == levelId);
            if (found == null) return false;
            if (found.LevelId == levelId)
            {
                if (found.PlaygroundProductId == "FREE") return true;
                if (valdetix.Sys.Singleton<AppStoreKit>.Instance.IsInAppProductPurchased(found.PlaygroundProductId))
                {
                    return true;
                }
            }
            return false;
        }        
    }
}
