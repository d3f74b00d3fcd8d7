using System.Collections.Generic;
using UnityEngine;

// Shows the rewards of the race wars milestone just reached (streak or event points, set before it opens):
// one slot per reward with its picture and quantity; Continue closes it.
public class RaceWarsRewardsUI : PopupScript
{
    public static RaceWarsManager.REWARD_TYPE _rewardType;

    protected override void OnStart()
    {
        base.OnStart();
        RaceWarsManager manager = RaceWarsManager.Instance;
        List<RaceWarsManager.MileStoneReward> rewards = manager.GetRewardListAtIndex(_rewardType, manager.GetCurrentMileStoneIndex(_rewardType) - 1)
            ?? new List<RaceWarsManager.MileStoneReward>();
        for (int i = 0; EB.Util.GetObjectExactMatch(gameObject, "Reward" + i) != null; i++)
        {
            GameObject slot = EB.Util.GetObjectExactMatch(gameObject, "Reward" + i);
            NGUITools.SetActive(slot, i < rewards.Count);
            if (i < rewards.Count)
            {
                EB.UIUtils.SetLabelContents(slot, "Reward" + i + "_Label", rewards[i].quantity.ToString());
                GameObject texture = EB.Util.GetObjectExactMatch(slot, "Reward" + i + "_Texture");
                texture.transform.localScale = rewards[i].GetImgScale();
                EB.Util.FindComponent<RewardTextureHelper>(texture).LoadTexture(rewards[i].GetRewardIconName());
            }
        }
    }

    void OnContinueClicked()
    {
        ClosePopup();
    }

    protected override void OnBackClicked()
    {
        ClosePopup();
    }
}
