/*
 * Reads and writes values under the current user's registry hive. When a key or value is absent it
 * returns sentinel numbers or empty strings instead of throwing.
 */
using System;
using System.IO.Ports;
using System.ServiceProcess;

using Microsoft.Win32;

namespace Helper
    {
    static internal class Tools
        {
        /// <summary>
        /// Returns the value converted to int, -1 when the key opens but the value is absent, and
        /// -2 when the key cannot be opened; a stored -1 reads the same as an absent value.
        /// </summary>
        static public int GetRegistryDataInt(string lpSubKey, string lpValueName)
            {
            RegistryKey rkey = Registry.CurrentUser.OpenSubKey(lpSubKey);
            if (rkey != null)
                {
                object obj = rkey.GetValue(lpValueName);
                if(obj == null)
                    return -1;

                return Convert.ToInt32(obj);
                }

            return -2;
            }

        /// <summary>
        /// Opens the key for writing, or creates it if it is absent, and stores data as a DWORD;
        /// returns 0 on success and -1 only when creation yields no key.
        /// </summary>
        static public int SetRegistryDataInt(string lpSubKey, string lpValueName, object data)
            {
            RegistryKey rkey = Registry.CurrentUser.OpenSubKey(lpSubKey, true);
            if (rkey != null)
                {
                rkey.SetValue(lpValueName, data, Microsoft.Win32.RegistryValueKind.DWord);
                }
            else
                {
                rkey = Registry.CurrentUser.CreateSubKey(lpSubKey, true);
                if (rkey != null)
                    {
                    rkey.SetValue(lpValueName, data, Microsoft.Win32.RegistryValueKind.DWord);
                    }
                else
                    {
                    return -1;
                    }
                }

            return 0;
            }

        /// <summary>
        /// A missing key and a missing value both yield an empty string.
        /// </summary>
        static public string GetRegistryDataString(string lpSubKey, string lpValueName)
            {
            RegistryKey rkey = Registry.CurrentUser.OpenSubKey(lpSubKey);
            if (rkey != null)
                {
                object obj = rkey.GetValue(lpValueName);
                if (obj == null)
                    return "";

                return obj.ToString();
                }

            return "";
            }
        }
    }
