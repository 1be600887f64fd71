/*
 * Shows the outcome popup for a pair of heroes. Start fills in both icons, a title and a message
 * picked by Success and Story, lights one heart per Story level, then scales the panel in and
 * blinks the highest lit heart. OnClick returns control through Callback, then shows an
 * interstitial ad and hides the banner.
 */
using System;
using System.Linq;
using DG.Tweening;
using Tavern.Common;
using Tavern.Popup;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ResultGO : MonoBehaviour
{
    public int ChiefID;
    public int BuddyID;
    public bool Success;
    public int Story;
    public Text TitleText;
    public Text BodyText;
    public HeroIcon Chief;
    public HeroIcon Buddy;
    public Image[] HeartImage;
    public Image MemoryImage;
    public Text MemoryText;
    public StoreSO Store;
    /// <summary>
    /// Defaults to an empty delegate so OnClick can invoke it without a null check.
    /// </summary>
    public Action Callback = () => { };


    private void Start()
    {
        Chief.HeroID = ChiefID;
        Buddy.HeroID = BuddyID;
        var message = string.Empty;
        // Story values below 5 pick the fixed message at index Story - 1, so Story 2 shows the
        // second entry. From 5 up, a random line from the two-entry lists is used.
        if(Story < 5)
        {
            message = (Success ? successMessage : failMessage)[Story - 1];
            TitleText.text = Success ? "冒险成功" : "冒险失败";
        }
        else
        {
            var msg = Success ? loveMessage : deadMessage;
            message = msg[UnityEngine.Random.Range(0, msg.Length)];
            TitleText.text = Success ? "表白成功" : "表白失败";
            if (!Success)
            {
                // A failed Story resets to 0, which leaves every heart gray and skips the blink
                // below.
                Story = 0;
            }
        }
        
        // The literal words chief and buddy are the placeholders for the two hero names, wrapped
        // in the same color tags Talk uses.
        message = message.Replace("chief", Talk.NameOpenTag + Store.HeroName(ChiefID) + Talk.NameCloseTag);
        message = message.Replace("buddy", Talk.NameOpenTag + Store.HeroName(BuddyID) + Talk.NameCloseTag);

        BodyText.text = message;
        
        for (int i = 0; i < HeartImage.Length; i++)
        {
            // Hearts 0 through Story - 1 are lit; with Story 3, hearts 0, 1 and 2 are white and
            // the rest are gray.
            if (i <= Story - 1)
            {
                HeartImage[i].color = Color.white;
            }
            else
            {
                HeartImage[i].color = Color.gray;
            }
        }

        transform.localScale = Vector3.zero;
        var seq = DOTween.Sequence()
            .Append(transform.DOScale(Vector3.one, 0.2f));
        if(Story > 0)
        {
            seq.Append(blink(Story - 1));
        }
    }

    public void OnClick()
    {
        Callback();
        AdManager.InstanceUnityAds.ShowAd(AdManager.AdType.insert, 45);
        AdManager.InstanceUnityAds.HideBanner();
    }

    private static string[] successMessage = new string[] {
        "chief和buddy的冒险自此开始！",
        "chief和buddy似乎很合拍",
        "chief似乎很在意buddy",
        "chief和buddy意识到对方的重要"
    };
    private static string[] failMessage = new string[] {
        "chief和buddy之间气氛有些微妙",
        "chief和buddy之间气氛有些险恶",
        "chief和buddy似乎不太合拍",
        "chief和buddy的关系冷淡",
    };
    private static string[] loveMessage = new string[] {
        "chief和buddy共赴幸福，可喜可贺",
        "谢谢带给我们感动的chief，还有buddy"
    };
    private static string[] deadMessage = new string[] {
        "就这样，chief和buddy的关系宣告终结",
        "chief再也没有见过buddy"
    };
    
    /// <summary>
    /// Toggles the heart at idx gray then white every 0.2 seconds; three loops take 1.2 seconds and
    /// end white.
    /// </summary>
    private Sequence blink(int idx)
    {
        return DOTween.Sequence()
            .AppendInterval(0.2f)
            .AppendCallback(() => HeartImage[idx].color = Color.gray)
            .AppendInterval(0.2f)
            .AppendCallback(() => HeartImage[idx].color = Color.white)
            .SetLoops(3);
    }
}
