/*
 * Picks a random hint for a level. If an entry's Level string parses to that level, the hint comes
 * from that entry's texts; otherwise it comes from the general list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace UI
{
  /// <summary>
  /// Container for settings of StarterView dialog
  /// </summary>
  public class StarterHintsData : MonoBehaviour 
  {
    [SerializeField]
    private List<ExplicitLevelTexts> _explicitLevelTexts;

    [SerializeField]
    private List<string> _texts;

    public string GetRandomHint(int level)
    {
      if (_texts.Count == 0) 
      {
        // Checked first, so level-specific texts are ignored while the general list is empty.
        return "Hints data are empty!!!";
      }
      List<string> texts = FindExplicitTexts(level);
      if (texts != null) return texts[Random.Range(0, texts.Count)];
      return _texts[Random.Range(0, _texts.Count)];
    }//GetRandomHint()

    #region Text solutions

    private List<string> FindExplicitTexts(int level)
    {
      if (_explicitLevelTexts == null || _explicitLevelTexts.Count == 0) 
      {
        return null;
      }//if
      for (int i = 0; i < _explicitLevelTexts.Count; i++) 
      {
        // Level strings must be integers, since int.Parse throws otherwise. They are parsed on
        // each lookup, and the first matching entry wins.
        if (int.Parse(_explicitLevelTexts[i].Level) == level) 
        {
          return _explicitLevelTexts[i].Texts;
        }//if
      }//for
      return null;
    }//FindExplicitTexts()

    #endregion

        #region Helping classes
    [System.Serializable]
    public class ExplicitLevelTexts
    {
      [SerializeField]
      private string _level;

      [SerializeField]
      private List<string>  _texts;

      public string Level
      {
        get
        {
          return _level;
        }
      }

      public List<string>  Texts
      {
        get
        {
          return _texts;
        }
      }

    }//class ExplicitLevelTexts
        #endregion

  }//class StarterHintsData

} // namespace UI
