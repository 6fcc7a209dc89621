/*
 * Callback signatures with no bodies of their own. StripText and SetProgText match
 * MainForm.StripTextPos and ShowProgText, so those two methods can be bound to them.
 */
using System;
using System.Drawing;

internal delegate void DelegateUpdateDevList();

internal delegate void DeviceSpotedID(ushort hw_major, ushort hw_minor, ushort fw_major, ushort fw_minor);

internal delegate void Disconnect_Click(object sender, EventArgs e);

internal delegate void InitRegistersArray(int devID, ushort hwMinor, ushort fwMajor, ushort fwMinor);

internal delegate void SetProgText(string strProg);

internal delegate void ShowResFromQueue(IntPtr ptrItem);

internal delegate void StripText(string str, int position, bool unlockCtrl, Color color);
