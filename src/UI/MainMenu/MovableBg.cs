/*
 * Moves a background horizontally against a ScrollRect for a parallax effect, recomputing only
 * when the scroll's normalized position changes.
 */
namespace UI.MainMenu {

	using UnityEngine;
	using UnityEngine.UI;
	using valdetix;

	public class MovableBg : MonoBehaviourExtend {

		[SerializeField] private ScrollRect _scroll;

		private float		_bgWidth;
		private float		_previousScrollFactor;
		private RectTransform _rectTransform;
		private float _offset;

		private void Start() {
			_rectTransform = GetComponent<RectTransform>();
			_offset = _rectTransform.sizeDelta.x / 2;
			UpdatePosition();
		}

		private void Update() {
			if (_previousScrollFactor != _scroll.horizontalNormalizedPosition) {
				UpdatePosition();
			}
		}
	
		private void UpdatePosition() {
			_previousScrollFactor	= _scroll.horizontalNormalizedPosition;
			_rectTransform.anchoredPosition = new Vector2( _offset * MovementFactor() * -1, _rectTransform.anchoredPosition.y );
		}
		private float MovementFactor() {
			// Maps position p from 0..1 to 2p - 1. With a 2000-wide rect the offset is 1000, so p
			// = 0.75 gives factor 0.5 and x = -500, and the ends give +1000 and -1000.
			return ( 0.5f - _scroll.horizontalNormalizedPosition) / 0.5f * -1;
		}
	}
}
