/*
 * Shows or hides a level button's chain image, and disables the button while the chain is shown,
 * based on level progress and purchases. It decides once in Start and again whenever
 * "FIRST_PLAYGROUND_PURCHASED" is broadcast, subscribing in Awake and unsubscribing in OnDestroy.
 */
namespace UI.MainMenu {
	using UnityEngine;
	using UnityEngine.UI;
	using valdetix;
	using Sys = valdetix.Sys;
	using Common;

	public class LevelChain : MonoBehaviourExtend {

		[SerializeField] private int _levelNumber;

		[SerializeField] private LevelsList _levelsList;

		private Button              _button;
		private LevelsList.LevelInfo _levelInfo;

		private GameObject _chainObj;

		public int LevelNumber {
			get {
				return _levelNumber;
			}
		}

		private void Awake() {
			MessengerGlobal<int>.AddListener("FIRST_PLAYGROUND_PURCHASED", UpdateChain);

			_button		= GetComponentInParent<Button>();
			_chainObj	= this.gameObject.transform.Find("LevelChainImage").gameObject;
		}

		private void Start() {
			_levelInfo = _levelsList.InfoList.Find( x => x.LevelId == _levelNumber);
			UpdateChain(-1);
		}

		private void OnDestroy() {
			MessengerGlobal<int>.RemoveListener("FIRST_PLAYGROUND_PURCHASED", UpdateChain);
		}

		/// <summary>
		/// Rules are checked in order and the first match wins. Level 1 is never chained.
		/// Multi-player levels open once any playground is bought. Levels 25 and 49 wait on levels
		/// 6 and 30 before the single-player rule is reached; under that rule, level 12 needs level
		/// 11 finished. The argument is unused.
		/// </summary>
		private void UpdateChain(int value) {

			bool show = false;

			if (_levelNumber == 1) {
				show = false;
			} else if (_levelInfo.PlayersCount > 1 && Sys.Singleton<Common.AppStoreKit>.Instance.IsSomePlaygroundPurchased() ) {
				show = false;
			} else if (_levelNumber == 25) {
				show = !Sys.Singleton<Common.AppStoreKit>.Instance.GetLevelFinished(6);
			} else if (_levelNumber == 49) {
				show = !Sys.Singleton<Common.AppStoreKit>.Instance.GetLevelFinished(30);
			} else if (_levelInfo.PlayersCount == 1) {
				show = !Sys.Singleton<Common.AppStoreKit>.Instance.GetLevelFinished(_levelNumber-1);
			} else {
				show = !Sys.Singleton<Common.AppStoreKit>.Instance.GreenSingleplayerFinished();
			}

			_chainObj.SetActive(show);
			_button.interactable = !show;
		}

	}
}
