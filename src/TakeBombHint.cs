/*
 * Hides the object that carries the assigned animator when TakeBombHintEnd is called.
 */
using UnityEngine;

public class TakeBombHint : MonoBehaviour
{
	[SerializeField]
	Animator _animator;

	public void TakeBombHintEnd()
	{
		_animator.gameObject.SetActive(false);
	}
}
