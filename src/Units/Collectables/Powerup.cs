/*
 * Shared behaviour for powerups. Visuals appear after a configurable delay, and the spawn
 * particles are destroyed three seconds after that. An optional shuffle counter counts down on
 * each processed move and pushes a ShufflePowerup action when it reaches zero. Collecting detaches
 * the powerup, fires the on-destroy callback, runs the subclass's OnCollect hook and destroys the
 * object. SetPowerupData must be called before the first MoveProcessed, because the countdown
 * reads the stored data.
 */
using UnityEngine;
using System.Collections;
using valdetix;
using valdetix.TouchManager;
using Units.Characters;

namespace Units.Collectables
{
	public abstract class Powerup : Collectable
	{
		public enum Type
		{
			UNDEFINED,
			SHIELD,
			SHUFFLE_ENEMIES,
			ROTATE_ARROWS,
			FREEZE_ENEMY,
			DOCK_ENEMY,
			TELEPORT
		}

		[SerializeField]
		private float _visualsShowDelay = 1.0f;

		[SerializeField]
		private GameObject _visuals;
		[SerializeField]
		private ParticleSystem _particles;

		[SerializeField]
		private Type _type;

		[SerializeField]
		private TextMesh _shuffleFrequencyText;

        [SerializeField]
        private bool _onPlaygroundAtBeginning = false;

        protected Powerup()
		{
		}

		#region Shuffle logic

		[System.Serializable]
		public class Data
		{
			public enum CooldownType
			{
				DECREASE_PER_MOVE,
				DECREASE_PER_PLAYER_CHANGE
			}

			public string Name;
			public CooldownType Cooldown;
			/// <summary>
			/// Any non-negative value caps how many of this type the manager creates in one game.
			/// </summary>
			public int MaxCountPerGame = -1;	// -1 == "Nekonecno"
			public int MaxCountOnPlayground = 3;
			/// <summary>
			/// -1 disables the shuffle countdown and hides the counter text.
			/// </summary>
			public int ShuffleFrequency = -1;
			public int GenerateCooldownMin = 3;
			public int GenerateCooldownMax = 5;
		}

		private Data _data;
		private int _actualShuffleFrequency;
		#endregion

		public Type PowerupType { get { return _type; } }
        public bool OnPlaygroundAtBeginning { get { return _onPlaygroundAtBeginning; } }
		protected GameObject Visuals { get { return _visuals; } }

		public void SetPowerupData(Data data)
		{
			_data = data;
			_actualShuffleFrequency = _data.ShuffleFrequency;

			if (_shuffleFrequencyText != null)
			{
				_shuffleFrequencyText.text = string.Empty + _actualShuffleFrequency;
				_shuffleFrequencyText.gameObject.SetActive((_data.ShuffleFrequency == -1) ? false : true);
			}
		}

		/// <summary>
		/// Stored as a plain Delegate and cast back to Callback&lt;Powerup&gt; before it is invoked
		/// in DoCollect.
		/// </summary>
		System.Delegate _onDestroyDelegate;

		public void SetOnDestroyDelegate(Callback<Powerup> onDestroyDelegate)
		{
			_onDestroyDelegate = onDestroyDelegate;
		}

		public void MoveProcessed(bool playerChanged)
		{
			// playerChanged is ignored, so every processed move counts the shuffle counter down.
			DecreaseShuffleFrequency();
		}

		#region Mono

		protected override void Start()
		{
			base.Start();

			_visuals.SetActive(false);
			StartForkCoroutine(ShowVisualsCoroutine());

            // Has to be regirstered if priwerup is on the playground at beginning of the game, that is normal hexagon.
            // Because it's not recognize the UnitAdd() call so it's needed to register it here.
            if (_onPlaygroundAtBeginning)
            {
                // The as-cast yields null when the raycasted hexagon is not a HexNormal.
                var hexagon = Common.Tools.GetRaycastedHexagon(gameObject) as Playground.Hexagons.HexNormal;
                PowerupsManager powerupsManager = GameObject.Find("GameController").GetComponent<PowerupsManager>();           
                // The manager matches this object's name against its data list to find the
                // settings.
                powerupsManager.RegisterPowerup(gameObject, hexagon);
            }
		}

		protected override void Awake()
		{
			base.Awake();

			Debug.Assert(_type != Type.UNDEFINED, "Powerups.Powerup.Awake() - undefined powerup type!!!");
		}

		#endregion

		protected override void DoCollect(Character character, bool fromDock)
		{
			// Detaches first so the hexagon no longer lists this unit.
			ActualHexagon.DettachUnit(this);
			ActualHexagon = null;

			if (_onDestroyDelegate != null)
			{
				Callback<Powerup> onDestroy = _onDestroyDelegate as Callback<Powerup>;
				if (onDestroy != null)
					onDestroy(this);
			}

			character.CreateOnCollectParticles();
			OnCollect(character);

			// Destroy takes effect at the end of the frame, so overrides that call this first can
			// still push their own actions afterwards.
			Destroy(gameObject);
		}

		protected virtual void OnCollect(Character character)
		{
		}


		#region Shuffle logic

		void DecreaseShuffleFrequency()
		{
			// Check if shuffle is enabled
			if (_data.ShuffleFrequency == -1)
				return;

			// With ShuffleFrequency 3 the counter goes 3, 2, 1, 0. At 0 it resets to 3 and a
			// ShufflePowerup is pushed, so every third move triggers a shuffle.
			_actualShuffleFrequency--;
			if (_actualShuffleFrequency == 0)
			{
				_actualShuffleFrequency = _data.ShuffleFrequency;

				Actions.ShufflePowerup shuffleAction = new Actions.ShufflePowerup(this);
				GameCtrl.Push(shuffleAction);
			}

			if (_shuffleFrequencyText != null)
				_shuffleFrequencyText.text = string.Empty + _actualShuffleFrequency;
		}

		#endregion

		#region Coroutines

		IEnumerator ShowVisualsCoroutine()
		{
			yield return new WaitForSeconds(_visualsShowDelay);

			_visuals.SetActive(true);
			StartForkCoroutine(DeleteStartingParticles());
		}

		IEnumerator DeleteStartingParticles()
		{
			yield return new WaitForSeconds(3);
			Destroy(_particles.gameObject);
		}

		#endregion
	}
}
