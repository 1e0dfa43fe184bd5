/*
 * Deactivates its own game object when OnEffectEnd is called.
 */
using valdetix;

public class AttackEnemyHint : MonoBehaviourExtend
{
    public void OnEffectEnd()
    {
        gameObject.SetActive(false);
    }
}
