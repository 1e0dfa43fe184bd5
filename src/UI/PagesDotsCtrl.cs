/*
 * Shows one active dot for the current page out of an inspector list, and steps through pages with
 * wrap-around, starting on page 0.
 */
using UnityEngine;
using System.Collections.Generic;

namespace UI
{
    public class PagesDotsCtrl : valdetix.MonoBehaviourExtend
    {
        [SerializeField]
        private List<GameObject> _dots;

        private int _actualIndex;

        public int ActualPageIndex
        {
            get
            {
                return _actualIndex;
            }
        }

        /// <summary>
        /// SetPage stores the index, so a later Next or Previous continues from it.
        /// </summary>
        public void SetPage(int index)
        {
            _actualIndex = index;
            for (int i = 0; i < _dots.Count; i++)
            {
                _dots[i].SetActive(index == i);
            }
        }

        public void NextPage()
        {
            _actualIndex++;
            // Past the last dot it wraps to the first: with 3 dots, index 2 goes to 0.
            if (_actualIndex >= _dots.Count)
            {
                _actualIndex = 0;
            }
            SetPage(_actualIndex);
        }

        public void PreviousPage()
        {
            _actualIndex--;
            // Below the first dot it wraps to the last: with 3 dots, index 0 goes to 2.
            if (_actualIndex < 0)
            {
                _actualIndex = _dots.Count - 1;
            }
            SetPage(_actualIndex);
        }

        void Start()
        {
            SetPage(0);
        }
    }
}
