/*
 * Runs a sliding carousel of how-to-play segments. NextSegment and PreviousSegment move the index
 * with wraparound and start a coroutine that slides the hexagon container sideways until every
 * segment is off screen. The coroutine then jumps the container to the mirrored position on the
 * far side, activates the new segment, and slides the container back to its origin. Characters and
 * bombs recorded at Start follow every step and are shown only when their stage id matches the
 * current segment. _movementInProgress rejects new requests until a slide has finished.
 */
using UnityEngine;
using System.Collections;
using valdetix;
using System.Collections.Generic;
using Common;
using Playground;
using Playground.Hexagons;
using Units.Characters;
using Units.Collectables;

namespace Tutorial
{
	public class HowToCtrl : MonoBehaviourExtend
	{
		[SerializeField] private List<HowToPlay> _howToSegments;

		[SerializeField] private float _speed = 0.5f;
		
		[SerializeField] private List<GameObject> _charactersObjects;
		[SerializeField] private List<GameObject> _bombsObjects;
		
		/// <summary>
		/// Each object mapped to its world position at Start. The x value is the base for offsets,
		/// and y and z are restored on every step.
		/// </summary>
		Dictionary<GameObject, Vector3> _charactersDict;
		Dictionary<GameObject, Vector3> _bombsDict;

		[HideInInspector]
		[SerializeField] private GameObject _hexagonsContainer;
		
		/// <summary>
		/// Defaults to 0, so Start shows the first segment.
		/// </summary>
		private int _actualSegment;
		/// <summary>
		/// Container position at Start; every slide ends by snapping back to it.
		/// </summary>
		private Vector3 _originPosition;

		private bool _movementInProgress = false;

		void Start()
		{
			_charactersDict = new Dictionary<GameObject, Vector3>();
			_bombsDict = new Dictionary<GameObject, Vector3>();

			for (int i = 0; i < _charactersObjects.Count; i++)
			{
				_charactersDict.Add(_charactersObjects[i], _charactersObjects[i].transform.position);
			}

			for (int i = 0; i < _bombsObjects.Count; i++)
			{
				_bombsDict.Add(_bombsObjects[i], _bombsObjects[i].transform.position);
			}

			_originPosition = _hexagonsContainer.transform.position;
			ActivateSegment(_actualSegment);
		}

		/// <summary>
		/// Returns false and leaves the index unchanged while a slide runs. With 3 segments the
		/// index goes 2 → 0, and direction +1 moves the container toward +x.
		/// </summary>
		public bool NextSegment()
		{
			if (_movementInProgress) { return false; }
			
			_actualSegment += 1;
			if (_actualSegment >= _howToSegments.Count) //> pece je cislo na 1 viac ako pole objektov
			{
				_actualSegment = 0;
			}
			
			StartForkCoroutine(MoveOutOfScreen(1f));
			return true;
		}
		
		/// <summary>
		/// Wraps 0 to Count - 1 and slides toward -x.
		/// </summary>
		public bool PreviousSegment()
		{
			if (_movementInProgress) { return false; }
			
			_actualSegment -= 1;
			if (_actualSegment < 0)
			{
				_actualSegment = _howToSegments.Count - 1;
			}
			
			StartForkCoroutine(MoveOutOfScreen(-1f));
			return true;
		}

		private IEnumerator MoveOutOfScreen(float movementDirectionIndex)
		{
			_movementInProgress = true;
			// Moves the container and objects by _speed per frame until no segment's hexagon is on
			// screen.
			while (!SegmentsOutOfScreen())
			{
				var newPos = new Vector3(_hexagonsContainer.transform.position.x + _speed * movementDirectionIndex, _hexagonsContainer.transform.position.y, _hexagonsContainer.transform.position.z);
				_hexagonsContainer.transform.position = newPos;
				AddMovementStepToObjects(_speed * movementDirectionIndex);
				yield return null;
			}

			// Mirrors across the origin so the container re-enters from the opposite side in the
			// same direction. With origin x 0 and the container at 12, it jumps to -12, and
			// objects go to their start x minus 12.
			var mirroredPosition = new Vector3(_originPosition.x + (_originPosition.x - _hexagonsContainer.transform.position.x), _originPosition.y, _originPosition.z);
			_hexagonsContainer.transform.position = mirroredPosition;
			AddOffsetFromOriginToObjects(_hexagonsContainer.transform.position.x - _originPosition.x);
			ActivateSegment(_actualSegment);
			
			float distanceFromCenter = Vector3.Distance(_hexagonsContainer.transform.position, _originPosition);
			// Steps until within _speed of the origin. With speed 0.5 starting from -12, that
			// takes 24 frames to reach 0; the snap below then removes any remainder.
			while (distanceFromCenter >= _speed)
			{
				var newPos = new Vector3(_hexagonsContainer.transform.position.x + _speed * movementDirectionIndex, _hexagonsContainer.transform.position.y, _hexagonsContainer.transform.position.z);
				_hexagonsContainer.transform.position = newPos;
				distanceFromCenter = Vector3.Distance(_hexagonsContainer.transform.position, _originPosition);
				AddMovementStepToObjects(_speed * movementDirectionIndex);
				yield return null;
			}
			
			_hexagonsContainer.transform.position = _originPosition;
			// Restores the objects' exact recorded positions so per-frame steps leave no drift.
			SetAllObjectsToOrigin();
			_movementInProgress = false;
		}

		private bool SegmentsOutOfScreen()
		{
			for (int i = 0; i < _howToSegments.Count; i++)
			{
				if (_howToSegments[i].IsOutOfScreen() == false)
					return false;
			}
			
			return true;
		}

		private void ActivateSegment(int segmentId)
		{
			// Compares each index with _actualSegment, activating that segment and deactivating
			// all others, then updates the objects' visibility.
			for (int i = 0; i < _howToSegments.Count; i++)
			{
				if (_actualSegment == i)
				{
					_howToSegments[i].ActivateSegment();
				}
				else
				{
					_howToSegments[i].DeactivateSegment();
				}
			}
			
			UpdateActiveForObjects();
		}

		private void SetAllObjectsToOrigin()
		{
            foreach (KeyValuePair<GameObject, Vector3> pair in _charactersDict)
			{
				pair.Key.transform.position = pair.Value;
            }
			
			foreach (KeyValuePair<GameObject, Vector3> pair in _bombsDict)
			{
				pair.Key.transform.position = pair.Value;
            }
		}

		private void AddMovementStepToObjects(float step)
		{
            foreach (KeyValuePair<GameObject, Vector3> pair in _charactersDict)
			{
				// Only x accumulates; y and z are reset to the recorded values each step.
				pair.Key.transform.position = new Vector3(pair.Key.transform.position.x + step, pair.Value.y, pair.Value.z);
            }
			
			foreach (KeyValuePair<GameObject, Vector3> pair in _bombsDict)
			{
				pair.Key.transform.position = new Vector3(pair.Key.transform.position.x + step, pair.Value.y, pair.Value.z);
            }
		}

		private void AddOffsetFromOriginToObjects(float offset)
		{
			foreach (KeyValuePair<GameObject, Vector3> pair in _charactersDict)
			{
				// Sets x from the recorded start rather than the current position, so earlier
				// steps are discarded.
				pair.Key.transform.position = new Vector3(pair.Value.x + offset, pair.Value.y, pair.Value.z);
            }

			foreach (KeyValuePair<GameObject, Vector3> pair in _bombsDict)
			{
				pair.Key.transform.position = new Vector3(pair.Value.x + offset, pair.Value.y, pair.Value.z);
            }
		}
		
		/// <summary>
		/// Each object is expected to have a Units.Unit component. It stays active only when its
		/// HowToPlayStageId equals the current segment index.
		/// </summary>
		private void UpdateActiveForObjects()
		{
			int stageId = -1;
			foreach (KeyValuePair<GameObject, Vector3> pair in _charactersDict)
			{
				Units.Unit unit = pair.Key.GetComponent<Units.Unit>();
				stageId = unit.HowToPlayStageId;
				pair.Key.SetActive(stageId == _actualSegment);
			}

			foreach (KeyValuePair<GameObject, Vector3> pair in _bombsDict)
			{
				Units.Unit unit = pair.Key.GetComponent<Units.Unit>();
				stageId = unit.HowToPlayStageId;
				pair.Key.SetActive(stageId == _actualSegment);
			}
		}
	}
}
