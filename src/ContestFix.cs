/*
 * Records a contest's reward swap from an old item id to a new one, plus a fix count.
 */
using UnityEngine;

public class ContestFix
{
    public int ContestId;
    public int OldRewardItemId;
    public int NewRewardItemId;
    public bool ForceFixAgain;
    public int FixCount;

    public ContestFix(int contestId, int oldRewardId, int newRewardId, int fixCount = 1)
    {
        this.ContestId = contestId;
        this.OldRewardItemId = oldRewardId;
        this.NewRewardItemId = newRewardId;
        this.FixCount = fixCount;
        // Counts above one set ForceFixAgain; the default of 1, zero or negative counts leave it
        // false.
        if (fixCount > 1)
        {
            this.ForceFixAgain = true;
        }
        else
        {
            this.ForceFixAgain = false;
        }
    }
}
