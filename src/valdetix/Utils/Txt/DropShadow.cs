/*
 * Gives a TextMesh a half-transparent black copy offset behind it, created on the first Update and
 * recreated if destroyed. The copy becomes the original's parent and mirrors its text.
 */
using UnityEngine;

namespace valdetix.Utils.Txt {
			public class DropShadow : MonoBehaviourExtend {

					TextMesh textMesh;
					GameObject shadow;
					TextMesh shadowTextMesh;

					void Init () {
							textMesh = gameObject.GetComponent<TextMesh> ();
							shadow = Instantiate (gameObject);

							var shadowController = shadow.GetComponent<DropShadow> ();
							// The clone carries this script too, and disabling it stops a chain of
							// shadows.
							shadowController.enabled = false;

							var offset = new Vector3 (-0.2f, 0.2f, 0);
							offset.Scale (transform.localScale);

							shadow.transform.parent = transform.parent;
							// At scale 2 the offset is (-0.4, 0.4, 0), so the shadow sits at +0.4
							// x and -0.4 y.
							shadow.transform.localPosition = transform.localPosition - offset;
							shadow.transform.localRotation = transform.localRotation;
							shadow.transform.localScale = transform.localScale;
							shadow.hideFlags = HideFlags.NotEditable;

							transform.parent = shadow.transform;
							var renderer = GetComponent<MeshRenderer> ();
							renderer.sortingOrder = renderer.sortingOrder + 1;


							shadowTextMesh = shadow.GetComponent<TextMesh> ();
							shadowTextMesh.color = new Color (0, 0, 0, 0.5f);
					}

					void Update () {
							if (!shadow) {
									Init ();
							} else if (shadowTextMesh.text != textMesh.text) {
									shadowTextMesh.text = textMesh.text;
							}
					}

			}
	
}
