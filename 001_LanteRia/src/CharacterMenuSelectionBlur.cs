/*
 * Highlights the lobby character chosen in the menu. The chosen character's whole object tree
 * moves onto the focus layer, the other goes back to the default layer, and the blur image effect
 * is turned on. With no selection, both characters return to the default layer and the blur is
 * switched off.
 */
using UnityEngine;

public class CharacterMenuSelectionBlur : MonoBehaviour {
    public int defaultLayer, focusLayer;
    public UnityStandardAssets.ImageEffects.BlurOptimized blurEffect;
    public GameObject sydney, stanley;

	void Start () {
        blurEffect.enabled = false;
	}
	
	public void Select(MainMenu.LobbySelection selection) {
        switch(selection) {
            case MainMenu.LobbySelection.None:
                ChangeLayer(sydney, defaultLayer);
                ChangeLayer(stanley, defaultLayer);
                blurEffect.enabled = false;
                break;

            case MainMenu.LobbySelection.Syd:
                ChangeLayer(sydney, focusLayer);
                ChangeLayer(stanley, defaultLayer);
                blurEffect.enabled = true;
                break;

            case MainMenu.LobbySelection.Stan:
                ChangeLayer(sydney, defaultLayer);
                ChangeLayer(stanley, focusLayer);
                blurEffect.enabled = true;
                break;
        }
    }

    /// <summary>
    /// Recursive, because GameObject.layer changes only one object: it sets the layer on go and
    /// then on every descendant, depth first.
    /// </summary>
    void ChangeLayer(GameObject go, int layer) {
        go.layer = layer;
        foreach(Transform t in go.transform) {
            ChangeLayer(t.gameObject, layer);
        }
    }
}
