/*
 * Finds the Hexagon under an object. It casts a ray straight down from height 10 above the
 * object's x and z, for 100 units, and returns the first hit carrying a Hexagon component, or
 * null.
 */
using UnityEngine;
using Playground.Hexagons;
using valdetix;


namespace Common
{
  public class Tools : MonoBehaviourExtend 
  {

    public static Hexagon GetRaycastedHexagon(GameObject obj)
    {
      RaycastHit[] hits = Physics.RaycastAll(new Vector3(obj.transform.position.x, 10.0f, obj.transform.position.z),
                                              new Vector3(0.0f, -1.0f, 0.0f), 100.0f);            
      Hexagon hex = null;                                      
      // RaycastAll does not sort hits by distance, so with several hexagons hit, the one returned
      // isn't tied to nearness.
      for (int i = 0; i < hits.Length; i++) 
      {
        hex = hits[i].collider.gameObject.GetComponent<Hexagon>();
        if (hex != null)
        {
          return hex;
        }//if
      }//for 
      return null;
    }//GetRaycastedHexagon()
    
  }// class Tools 
} // namespace Common
