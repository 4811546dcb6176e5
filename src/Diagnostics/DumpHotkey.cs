/*
 * Each frame, while the dump setting is on, checks the configured key and runs the dump writer on
 * a press, swallowing any exception so polling goes on next frame.
 */
using Brimevel.TabSecret.Configuration;
using System;
using UnityEngine;

namespace Brimevel.TabSecret.Diagnostics
{
    /// <summary>
    /// Global dump hotkey, polled in Update.
    /// </summary>
    internal class DumpHotkey : MonoBehaviour
    {
        private void Update()
        {
            // A missing (null) setting counts as off.
            if (TabSecretSettings.DumpEnabled?.Value != true)
            {
                return;
            }
            try
            {
                if (ZInput.GetKeyDown(TabSecretSettings.DumpKey.Value))
                {
                    DumpWriter.Run();
                }
            }
            catch (Exception)
            {
                // Never throw from Update.
            }
        }
    }
}
