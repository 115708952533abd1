/*
 * In the editor camera state, lets the mouse pick, drag and delete spawnable level items. Mouse
 * down raycasts against MovableItemLayers and walks up the parents of the hit object to the
 * nearest jSpawnableItem. While the button is held, the item follows the cursor, and holding Left
 * Control snaps it to GridSize. Mouse up stores the item's position as its SpawnPos. Delete or
 * Backspace destroys the held item.
 */
using UnityEngine;

public class jEditorMoveObj : MonoBehaviour
{
  [SerializeField] LayerMask MovableItemLayers;
  [SerializeField] Vector2 GridSize;
  private Transform m_interface;
  private Transform EditorPrefab;

	// Use this for initialization
	void Start ()
  {
    m_interface = GameObject.Find("jLevelInterface").transform;
	}
	
	// Update is called once per frame
	void Update ()
  {
    if (CameraManager.instance.cameraState != CameraState.EDITOR)
      return;

    Ray ray = Camera.main.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0.0f));

    if (Input.GetMouseButtonDown(0))
    {
      RaycastHit result;
      if (Physics.Raycast(ray, out result, Mathf.Infinity, MovableItemLayers))
      {
        EditorPrefab = result.transform;
        if(EditorPrefab != null && (EditorPrefab.GetComponent<jSpawnableItem>() != null || EditorPrefab.parent != null))
        {
          // The climb gives up with no selection if it reaches a root object or the
          // jLevelInterface transform before finding a jSpawnableItem.
          while (EditorPrefab.GetComponent<jSpawnableItem>() == null)
          {
            if (EditorPrefab.parent == null || EditorPrefab.parent == m_interface)
            {
              EditorPrefab = null;
              break;
            }
            EditorPrefab = EditorPrefab.parent;
          }
        }
        else
        {
          EditorPrefab = null;
        }
      }
    }
    else if(Input.GetMouseButtonUp(0) && EditorPrefab != null)
    {
      jSpawnableItem item = EditorPrefab.GetComponent<jSpawnableItem>();
      if(item != null)
      {
        item.SpawnPos = EditorPrefab.transform.position;
        EditorPrefab = null;
      }
      else
      {
        EditorPrefab = null;
      }
    }

    if ((Input.GetKeyUp(KeyCode.Delete) || Input.GetKeyUp(KeyCode.Backspace)) && EditorPrefab != null)
    {
      Destroy(EditorPrefab.gameObject);
      EditorPrefab = null;
    }

    if (EditorPrefab)
    {
      Vector3 pos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, -Camera.main.transform.position.z - 5.0f));
      if (Input.GetKey(KeyCode.LeftControl))
      {
        // The int cast truncates toward zero. With GridSize.x 2, an x of 5.7 snaps to 4 and an x
        // of -5.7 snaps to -4; z is always fixed at -5.
        EditorPrefab.transform.position = new Vector3((int)(pos.x / GridSize.x) * GridSize.x, (int)(pos.y / GridSize.y) * GridSize.y, -5.0f);
      }
      else
      {
        EditorPrefab.transform.position = pos;
      }
    }
  }
}
