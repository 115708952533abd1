/*
 * Holds save mount name, file name and buffer-size constants; the private constructor blocks
 * creating instances from outside the class.
 */
using UnityEngine;
using LanteRia;

public class SwitchSaveDataHandler
{
    const string MOUNT_NAME = "EarthNight";
    const string FILE_NAME = "EarthNightSave";

    const int SWITCH_SAVE_SIZE_BUFFER = 32;

    private SwitchSaveDataHandler()
    {
    }
}
