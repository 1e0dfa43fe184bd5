/*
 * Speech-bubble dialog texts, each paired with a float time constant sharing its suffix.
 */
using UnityEngine;

namespace Common
{
  public class Texts 
  {
    #region Bubble dialogs
    public const string TXT_BUBBLE_DIALOG_NEED_BOMB = "Vole, najdi si najprv bombu!";
    public const float TIME_BUBBLE_DIALOG_NEED_BOMB = 2.0f;

    public const string TXT_BUBBLE_DIALOG_CANOT_ATTACK_SHIELD = "Ajeje, jeho stit je moc silny, tam nejdem!";
    public const float TIME_BUBBLE_DIALOG_CANOT_ATTACK_SHIELD = 2.0f;
    #endregion
  }
}// namespace Common
