/*
 * Collects named debug values from other scripts into an array of slots and draws them on screen
 * on each GUI pass. Setters record only while RealTimeDebugMode is 1. Each one fills the slot at
 * the shared VariablesSaved counter and advances it, and ResetIndex sets the counter back to zero.
 * OnGUI draws slots from zero up to the counter: attached floats appear next to their object,
 * everything else as rows near the right edge.
 */
using System;
using UnityEngine;

public class mRuntimeDebugger : MonoBehaviour
{
  public static mRuntimeDebugger m_Instance;

  CameraManager MainCamera;
  Camera TheCam;

  void Start()

  {
    // Setters write through this static instance, so it must be set before anything is recorded.
    m_Instance = this;
    MainCamera = Camera.main.GetComponent<CameraManager>();
    TheCam = MainCamera.GetComponent<Camera>();
  }

  public enum DEBUGTYPES
  {
    DINT,
    DFLOAT,
    DSTRING,
    DBOOL,
    DGOBJ

  };

  [Serializable]
  public class DEBUGVARS
  {
    public string DebugVarName;
    public DEBUGTYPES VarType;
    public float DValue;
    public bool BValue;
    public GameObject Go;
    public bool Attached;

    public string DString;
    public GameObject DGobj;



  }

  /// <summary>
  /// Gate for every setter: only the value 1 records, and OnGUI still draws whatever slots are
  /// counted.
  /// </summary>
  public static int RealTimeDebugMode=0;

  /// <summary>
  /// Slots are filled in place by index, so each element needs an existing DEBUGVARS object.
  /// </summary>
  public DEBUGVARS[] AllDebugVars = new DEBUGVARS[350];

  /// <summary>
  /// Static and shared by all setters. It only grows between ResetIndex calls, so a new value takes
  /// the next slot instead of replacing an earlier one with the same name.
  /// </summary>
  static int VariablesSaved = 0;

  //function that adds the variable to the list of 
  public void UpdateVarFloat(string debugvarname,float dvalue,GameObject mythis,bool Attached=false)
  {
    if(RealTimeDebugMode == 1)
    {
      if(m_Instance)
      {
        m_Instance.AllDebugVars[VariablesSaved].DebugVarName = debugvarname;
        m_Instance.AllDebugVars[VariablesSaved].DValue = dvalue;
        m_Instance.AllDebugVars[VariablesSaved].VarType = DEBUGTYPES.DFLOAT;
        m_Instance.AllDebugVars[VariablesSaved].Go = mythis;
        m_Instance.AllDebugVars[VariablesSaved].Attached = Attached;
        VariablesSaved += 1;
      }
    }
  }

  public void UpdateVarBool(string debugvarname, bool bvalue, GameObject mythis)
  {
    if(RealTimeDebugMode == 1)
    {
      m_Instance.AllDebugVars[VariablesSaved].DebugVarName = debugvarname;
      m_Instance.AllDebugVars[VariablesSaved].BValue = bvalue;
      m_Instance.AllDebugVars[VariablesSaved].VarType = DEBUGTYPES.DBOOL;
      m_Instance.AllDebugVars[VariablesSaved].Go = mythis;
      VariablesSaved += 1;
    }
  }

  public void UpdateVarString(string debugvarname, string debugstring, GameObject mythis)
  {
    if(RealTimeDebugMode == 1)
    {
      m_Instance.AllDebugVars[VariablesSaved].DebugVarName = debugvarname;
      m_Instance.AllDebugVars[VariablesSaved].DString = debugstring;
      m_Instance.AllDebugVars[VariablesSaved].VarType = DEBUGTYPES.DSTRING;
      m_Instance.AllDebugVars[VariablesSaved].Go = mythis;
      VariablesSaved += 1;
    }
  }

  public void UpdateVarGameObject(string debugvarname, GameObject gameobj, GameObject mythis)
  {
    if(RealTimeDebugMode == 1)
    {
      m_Instance.AllDebugVars[VariablesSaved].DebugVarName = debugvarname;
      m_Instance.AllDebugVars[VariablesSaved].DGobj = gameobj;
      m_Instance.AllDebugVars[VariablesSaved].VarType = DEBUGTYPES.DGOBJ;
      m_Instance.AllDebugVars[VariablesSaved].Go = mythis;
      VariablesSaved += 1;
    }
  }

  /// <summary>
  /// The next batch starts again at slot zero; older slot contents stay but are not drawn until
  /// they are overwritten.
  /// </summary>
  public void ResetIndex()
  {
    VariablesSaved = 0;
  }



  void OnGUI()

  {
    // Slot 0 has no predecessor, so it always gets a full row with its object name; later slots
    // compare their object with the one before.
    for(int t = 0; t < VariablesSaved; ++t)
    {
      if(t > 0)
      {
        if(m_Instance.AllDebugVars[t].Attached == true)
        {
          // Attached entries of types other than float draw nothing.
          if(m_Instance.AllDebugVars[t].VarType == DEBUGTYPES.DFLOAT)
          {
            // WorldToScreenPoint measures y from the bottom while GUI rects measure from the top,
            // hence Screen.height - p.y.
            Vector3 p = TheCam.WorldToScreenPoint(m_Instance.AllDebugVars[t].Go.transform.position);
            GUI.Label(new Rect(p.x - (20f), (Screen.height) - p.y, 500, 30), " " + m_Instance.AllDebugVars[t].DebugVarName + ": " + m_Instance.AllDebugVars[t].DValue);
          }
        }
        else
        {
          // A value from a new object gets a row with the object's name, 450 from the right edge;
          // further values from the same object drop the name and sit at 420, except strings,
          // which keep the full form.
          if(m_Instance.AllDebugVars[t].Go != m_Instance.AllDebugVars[t - 1].Go)
          {
            if(m_Instance.AllDebugVars[t].VarType == DEBUGTYPES.DBOOL)
            {
              // Rows step 20 pixels down from 15% of the screen height: on a 1080-pixel screen,
              // slot 3 sits at 162 + 60 = 222.
              GUI.Label(new Rect(Screen.width - 450, Screen.height * 0.15f + t * 20, 500, 30), m_Instance.AllDebugVars[t].Go + "    " + m_Instance.AllDebugVars[t].DebugVarName + "     " + m_Instance.AllDebugVars[t].BValue);
            }
            else if(m_Instance.AllDebugVars[t].VarType == DEBUGTYPES.DSTRING)
            {
              GUI.Label(new Rect(Screen.width - 450, Screen.height * 0.15f + t * 20, 500, 30), m_Instance.AllDebugVars[t].Go + "    " + m_Instance.AllDebugVars[t].DebugVarName + "     " + m_Instance.AllDebugVars[t].DString);
            }
            else if(m_Instance.AllDebugVars[t].VarType == DEBUGTYPES.DGOBJ)
            {
              GUI.Label(new Rect(Screen.width - 450, Screen.height * 0.15f + t * 20, 500, 30), m_Instance.AllDebugVars[t].Go + "    " + m_Instance.AllDebugVars[t].DebugVarName + "     " + m_Instance.AllDebugVars[t].DGobj);
            }
            else
            {
              GUI.Label(new Rect(Screen.width - 450, Screen.height * 0.15f + t * 20, 500, 30), m_Instance.AllDebugVars[t].Go + "    " + m_Instance.AllDebugVars[t].DebugVarName + "     " + m_Instance.AllDebugVars[t].DValue);
            }
          }
          else
          {
            if(m_Instance.AllDebugVars[t].VarType == DEBUGTYPES.DBOOL)
            {
              GUI.Label(new Rect(Screen.width - 420, Screen.height * 0.15f + t * 20, 500, 30), "    " + m_Instance.AllDebugVars[t].DebugVarName + "     " + m_Instance.AllDebugVars[t].BValue);
            }
            else if(m_Instance.AllDebugVars[t].VarType == DEBUGTYPES.DSTRING)
            {
              GUI.Label(new Rect(Screen.width - 450, Screen.height * 0.15f + t * 20, 500, 30), m_Instance.AllDebugVars[t].Go + "    " + m_Instance.AllDebugVars[t].DebugVarName + "     " + m_Instance.AllDebugVars[t].DString);
            }
            else if(m_Instance.AllDebugVars[t].VarType == DEBUGTYPES.DGOBJ)
            {
              GUI.Label(new Rect(Screen.width - 420, Screen.height * 0.15f + t * 20, 500, 30), "    " + m_Instance.AllDebugVars[t].DebugVarName + "     " + m_Instance.AllDebugVars[t].DGobj);
            }
            else
            {
              GUI.Label(new Rect(Screen.width - 420, Screen.height * 0.15f + t * 20, 500, 30), "    " + m_Instance.AllDebugVars[t].DebugVarName + "     " + m_Instance.AllDebugVars[t].DValue);
            }
          }
        }
      }
      else
      {
        // Slot 0 treats only bool separately and prints DValue for every other type.
        if(m_Instance.AllDebugVars[t].VarType == DEBUGTYPES.DBOOL)
        {
          GUI.Label(new Rect(Screen.width - 450, Screen.height * 0.15f + t * 20, 500, 30), m_Instance.AllDebugVars[t].Go + "    " + m_Instance.AllDebugVars[t].DebugVarName + "     " + m_Instance.AllDebugVars[t].BValue);
        }
        else
        {
          GUI.Label(new Rect(Screen.width - 450, Screen.height * 0.15f + t * 20, 500, 30), m_Instance.AllDebugVars[t].Go + "    " + m_Instance.AllDebugVars[t].DebugVarName + "     " + m_Instance.AllDebugVars[t].DValue);
        }
      }
    }
  }
}
