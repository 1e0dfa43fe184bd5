/*
 * Static pass-through wrappers over the Prime31 Android Facebook plugin for init, login, session
 * check and the share dialog. Each one forwards its arguments unchanged.
 */
using UnityEngine;
using Prime31;
using System.Collections.Generic;


namespace Common.Social
{
  public class FacebookBinding
  {

    public static void init()
    {
      FacebookAndroid.init(true);
    }//init()

    public static void showFacebookShareDialog(Dictionary<string, object> parameters)
    {
      FacebookAndroid.showFacebookShareDialog(parameters);
    }//showFacebookShareDialog

    public static bool isSessionValid()
    {
      return FacebookAndroid.isSessionValid();
    }//isSessionValid()

    public static void login()
    {
      FacebookAndroid.login();
    }//login()
  }//class FacebookBinding 

} // namespace Common.Social
