/*
 * The data shape that LitJson fills from the sequencer JSON; BPM and partTime default to 120 and
 * 4.
 */
using UnityEngine;

public class RezData {
    public double BPM = 120;
    public int partTime = 4;
    public RezPhase[] phases;
    public RezSE[] ses;
}
