/*
 * Lowers its RectTransform's anchored y from the Start value toward 0 as TitleCtrl raises
 * progress, keeping x fixed.
 */
using UnityEngine;

namespace UI.MainMenu
{
    public class TitlePlayersCount : valdetix.MonoBehaviourExtend
    {
        private Vector2 _originLocalPosition;
        private RectTransform _rectTransform;

        public void UpdateProgress(float progress)
        {
            // y = origin.y × (1 − progress): from 40, a progress of 0.5 gives 20 and 1 gives 0.
            _rectTransform.anchoredPosition = new Vector2(_originLocalPosition.x, _originLocalPosition.y - _originLocalPosition.y * progress);
        }

        void Start()
        {
            _rectTransform = GetComponent<RectTransform>();
            _originLocalPosition = _rectTransform.anchoredPosition;
        }
    }
}
