/*
 * Plain data record for one stereo device: three int arrays, interlace direction and shift flags,
 * two shift-adjust flags and a string, each stored exactly as the constructor receives it (arrays
 * by reference).
 */
using UnityEngine;
using System;

[Serializable]
public class StereoDeviceDesc
{
  public int[] off, on, portrait;
  public bool verticalInterlace;
  public bool interlaceShift;
  public bool invertPortraitShift, rotateShift;
  public string file;
  
  public StereoDeviceDesc(int[] off, int[] on, int[] portrait, bool vinterlace, bool ishift, bool invertPortraitShift, bool rotateShift, string file) {
    this.off = off;
    this.on = on;
    this.portrait = portrait;
    this.verticalInterlace = vinterlace;
    this.interlaceShift = ishift;
    this.invertPortraitShift = invertPortraitShift;
    this.rotateShift = rotateShift;
    this.file = file;
  }
}
