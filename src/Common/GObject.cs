/*
 * Abstract base that gives subclasses empty, overridable Unity Awake, Start and OnDestroy hooks.
 */
using UnityEngine;
using valdetix;

namespace Common {
	/// <summary>
	/// GObject
	/// </summary>
	public abstract class GObject : MonoBehaviourExtend {
		protected virtual void Awake() {
		}

		protected virtual void Start() {
		}

		protected virtual void OnDestroy() {
		}
	}
}
