/*
 * Runs a dialogue popup that types out the current talk line, then offers a continue prompt, two
 * answer buttons, or a quest panel. SetScript loads a script and starts the first line. Each
 * Update reveals more characters until the line is complete, then sets wait. Next either finishes
 * the line at once or moves to the next one, and OnClickAnswer commits a choice. In the quest
 * panel, Page1 holds buddy, dungeon and cook slots built by reloadQuest. Clicking a slot fills
 * Page2 with a list and slides both pages left, and pageBack slides them back. All choices go into
 * the shared Result, where -1 means not chosen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Tavern.Common;
using Tavern.Tavern;
using DG.Tweening;

namespace Tavern.Popup {
    public class PopupImage: MonoBehaviour {
        /// <summary>
        /// Snapshot of the popup's state returned by Next. Answer, Buddy, Dungeon and Cook hold -1
        /// until a choice is made, and Done turns true after Next is called on the last line once
        /// it is fully shown.
        /// </summary>
        public struct Result {
            public bool Done;
            public int Answer;
            public int Buddy;
            public int Dungeon;
            public int Cook;
        }

        public RectTransform Page1;
        public RectTransform Page2;
        public Text MessageText;
        public Image PromptImage;
        public ScrollRect QuestScroll;
        public RectTransform QuestContent;
        public Button Answer1Button;
        public Text Answer1Text;
        public Button Answer2Button;
        public Text Answer2Text;

        public RectTransform ListContent;

        public Image ArrowImage;
        public GameObject video;

        public GameObject QuestButtonPrefab;
        public GameObject QuestBuddyButtonPrefab;
        public GameObject QuestDungeonButtonPrefab;
        public GameObject QuestCookButtonPrefab;
        public GameObject ListBuddyButtonPrefab;
        public GameObject ListItemButtonPrefab;
        public GameObject ListCookButtonPrefab;
        public GameObject ListBackButtonPrefab;
        public GameObject ListHelpPrefab;

        public StoreSO Store;
        public LevelSO LevelSO;

        public CommonAudioSource Audio;

        /// <summary>
        /// Gives the local x position for the speaker arrow from a hero ID and rival ID. By default
        /// it returns 0, so the arrow stays at x = 0 unless the owner replaces this delegate.
        /// </summary>
        public Func<int, string, float> ArrowX = (int heroID, string rivalID) => {
            return 0;
        };

        public Dictionary<string, string> RivalName = new Dictionary<string, string>();
        public Dictionary<string, string> RivalIcon = new Dictionary<string, string>();

        /// <summary>
        /// Called with the line and its index whenever a DefaultTalkLine starts, from both
        /// SetScript and Next.
        /// </summary>
        public Action<DefaultTalkLine, int> LineStartCallback = (DefaultTalkLine line, int idx) => {};
        public Action LineDoneCallback = () => {};

        private Talk talk = new Talk();
        /// <summary>
        /// Time the current line began typing. Update reads elapsed time from it, and Next and
        /// Update shift it to skip ahead.
        /// </summary>
        private float startAt;
        /// <summary>
        /// True once the current line is fully shown. Update then stops typing until Next or
        /// SetScript clears it.
        /// </summary>
        private bool wait;
        private Result result;
        /// <summary>
        /// Quest slots built by reloadQuest in the order buddy, dungeon, cook. OnClickAnswer relies
        /// on index 0 being buddy and index 1 being dungeon.
        /// </summary>
        private List<GameObject> questItems = new List<GameObject>();
        private List<GameObject> listItems = new List<GameObject>();

        /// <summary>
        /// Typing rate in characters per second.
        /// </summary>
        private static int speed = 20;

        private void Start() {
            video.SetActive(false);
            result = new Result {
                Done = false,
                Answer = -1,
                Buddy = -1,
                Dungeon = -1,
                Cook = -1
            };
            // Page2 is moved only after a frame has passed, so its rect width is laid out first.
            StartCoroutine(setPage());
            MessageText.text = string.Empty;
            // The continue prompt blinks forever (-1 loops), fading for 0.5 s each way. It stays
            // hidden until a non-fork line finishes.
            PromptImage.DOFade(0f, 0.5f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
            PromptImage.gameObject.SetActive(false);
            QuestScroll.gameObject.SetActive(false);
            Answer1Button.gameObject.SetActive(false);
            Answer2Button.gameObject.SetActive(false);
        }

        private IEnumerator setPage() {
            yield return null;
            // Parks Page2 one full width to the right of its layout position, which is where the
            // list slides in from.
            Page2.localPosition += new Vector3(Page2.rect.width, 0f, 0f);
        }
                
        private void Update() {
            if (wait) {
                return;
            }
            if (talk.Lines == null) {
                return;
            }
            // Turns elapsed time into a visible character count. For example, 0.26 s × 20 = 5.2,
            // which rounds up to 6 characters.
            var t = Time.time - startAt;
            var cp = Mathf.CeilToInt(t * speed);
            if (cp < talk.Line.Text.Length) {
                var tag = string.Empty;
                // Keeps rich-text tags from ever showing half-typed. Inside an opening tag, the
                // count jumps past its '>'. Between the tags, the closing-tag text is appended so
                // the markup stays balanced. Inside a closing tag, the count jumps past it.
                foreach (var index in talk.Line.TagAt) {
                    if (index.OpenLT <= cp && cp <= index.OpneGT) {
                        cp = index.OpneGT + 1;
                        tag = talk.Line.Text.Substring(index.CloseLT, index.CloseGT - index.CloseLT);
                        // Moves the start time back by the tag's length, so the skipped characters
                        // count as time already spent and the next characters do not stall. A
                        // 7-character tag at speed 20 moves it back by 0.35 s.
                        startAt -= 1f * (index.OpneGT - index.OpenLT + 1) / speed;
                    } else if (index.OpneGT < cp && cp < index.CloseLT) {
                        tag = talk.Line.Text.Substring(index.CloseLT, index.CloseGT - index.CloseLT);
                    } else if (index.CloseLT <= cp && cp <= index.CloseGT) {
                        cp = index.CloseGT + 1;
                        startAt -= 1f * (index.CloseGT - index.CloseLT + 1) / speed;
                    }
                }
                MessageText.text = talk.Line.Text.Substring(0, cp) + tag;
            } else {
                MessageText.text = talk.Line.Text;
                // Reached once the count passes the text length, including after Next sets startAt
                // to 0 to force the line to finish.
                talk.OnLineDone();
                if (talk.Line.Type == TalkLineType.Advice) {
                    Answer1Button.gameObject.SetActive(true);
                    Answer1Text.text = (talk.Line as ForkTalkLine).Answer[0];
                    Answer2Button.gameObject.SetActive(true);
                    Answer2Text.text = (talk.Line as ForkTalkLine).Answer[1];
                    // When the second answer is this exact string, the video object is also shown.
                    if ((talk.Line as ForkTalkLine).Answer[1] == "看") {
                        video.SetActive(true);
                    }
                } else if (talk.Line.Type == TalkLineType.Quest) {
                    QuestScroll.gameObject.SetActive(true);
                    reloadQuest();
                    Answer1Button.gameObject.SetActive(true);
                    Answer1Text.text = "稍等一会";
                    Answer2Button.gameObject.SetActive(true);
                    Answer2Text.text = "就这样走吧";
                } else {
                    PromptImage.gameObject.SetActive(true);
                }
                // Stops any further typing until Next or SetScript resumes it. LineDoneCallback
                // fires once per finished line.
                wait = true;
                LineDoneCallback();
            }
        }

        public void SetScript(string[] script, int idx = 0) {
            // Hero names come from Store.Hero in order, and RivalName supplies the rival lookups.
            talk.Load(script, Store.Hero.Select(e => e.Name).ToArray(), RivalName);
            // Steps forward until the talk index reaches idx, so playback can resume partway
            // through a script. An idx of 0 starts at the first line.
            while (talk.Index < idx) {
                talk.Step();
            }
            applyTalker();
            startAt = Time.time;
            wait = false;
            if (talk.Line is DefaultTalkLine) {
                LineStartCallback(talk.Line as DefaultTalkLine, talk.Index);
            }
        }

        /// <summary>
        /// Applies the current line's talker visuals through TalkerGO. The arrow is hidden when
        /// HeroID is -1, and otherwise placed at the x position given by ArrowX.
        /// </summary>
        private void applyTalker() {
            GetComponent<TalkerGO>().Apply(talk.Line, RivalName, RivalIcon);
            if (talk.Line.HeroID == -1) {
                ArrowImage.gameObject.SetActive(false);
            } else {
                ArrowImage.gameObject.SetActive(true);
                var pos = ArrowImage.rectTransform.localPosition;
                pos.x = ArrowX(talk.Line.HeroID, talk.Line.RivalID);
                ArrowImage.rectTransform.localPosition = pos;
            }
        }

        /// <summary>
        /// Steps run in order. Lines that cannot step ignore the call. A line still typing is
        /// finished on the next Update. On the last finished line, Done is set. Otherwise the next
        /// line starts and the prompt is hidden. The current Result is returned in every case.
        /// </summary>
        public Result Next() {
            if (!talk.Line.CanStep) {
                return this.result;
            }
            if (!wait) {
                // Setting startAt to 0 makes the elapsed time equal Time.time, which is larger
                // than any line length divided by speed. The next Update then shows the whole
                // line.
                startAt = 0;
                return this.result;
            }
            if (talk.End) {
                this.result.Done = true;
                return this.result;
            }
            talk.Step();
            applyTalker();
            startAt = Time.time;
            wait = false;
            if (talk.Line is DefaultTalkLine) {
                LineStartCallback(talk.Line as DefaultTalkLine, talk.Index);
            }
            PromptImage.gameObject.SetActive(false);
            return this.result;
        }

        public void OnClickAnswer(int answerIdx) {
            result.Answer = answerIdx;
            // For a quest line, answer 1 sends the party out, which needs a buddy. Without one,
            // the buddy and dungeon slots shake with beeps and the answer is not committed.
            if (talk.Line.Type == TalkLineType.Quest && answerIdx == 1) {
                if (result.Buddy == -1) {
                    questItems[0].transform.DOShakePosition(0.5f, 10f, 10, 0f, false, true);
                    Audio.PlayBeep();
                    questItems[1].transform.DOShakePosition(0.5f, 10f, 10, 0f, false, true);
                    Audio.PlayBeep();
                    return;
                } else {
                    if (result.Dungeon == -1) {
                        // If no dungeon was chosen, the quest uses dungeon 0.
                        result.Dungeon = 0;
                    }
                    var cook = result.Cook == -1 ? Cook.Empty : LevelSO.Cook[result.Cook];
                    var questGroup = new Couple(Store.HeroQuest, result.Buddy).IndexIn(6);
                    // Each pair group has five memory slots, and the story value picks one. For
                    // example, group 3 with story 2 gives index 17. The toast is only set when
                    // that memory is still false.
                    var memoryIndex = questGroup * 5 + Store.Story[questGroup];
                    var memories = Store.Memory.ToArray();
                    if (!memories[memoryIndex]) {
                        ToastGO.Memory = memoryIndex;
                    }
                    var totalDungeon = Store.QuestComplete(
                        Store.HeroQuest, result.Buddy,
                        LevelSO.Dungeon[result.Dungeon], cook
                    );
                    // The returned amount is reported as an extra line with hero ID -1, so
                    // applyTalker hides the arrow for it.
                    talk.AddLine(string.Format("收到介绍费{0}G", totalDungeon), -1, string.Empty);
                    Audio.PlayMoney();
                }
            }
            talk.CommitAnswer(answerIdx);
            // Next runs after the answer is committed, so by the time the sound is chosen below,
            // talk.Line is already the following line.
            Next();
            QuestScroll.gameObject.SetActive(false);
            Answer1Button.gameObject.SetActive(false);
            Answer2Button.gameObject.SetActive(false);
            if (answerIdx == 0) {
                Audio.PlayNG();
            } else if (answerIdx == 1 && talk.Line.Type != TalkLineType.Quest) {
                Audio.PlayOK();
            }
        }

        /// <summary>
        /// Lists heroes who can join the quest hero. A hero is skipped if their state is not
        /// Attend, if they are the quest, offense or defense hero, if their story value with the
        /// quest hero is 4 or more, or if they have a love map entry. A back button is added last.
        /// </summary>
        private void onBuddyClick() {
            var loveMap = Store.LoveMap;
            for (var i = 0; i < Store.Hero.Length; i += 1) {
                var h = Store.Hero[i];
                var isAttend = h.State != StoreHeroState.Attend;
                var isPartner = i == Store.HeroQuest || i == Store.HeroOffense || i == Store.HeroDefense;
                Func<bool> isLocked = () => {
                    return Store.Story[new Couple(i, Store.HeroQuest).IndexIn(6)] >= 4;
                };
                var hasRival = loveMap[i] != -1;
                if (isAttend || isPartner || isLocked() || hasRival) {
                    continue;
                }
                var go = Instantiate(ListBuddyButtonPrefab, ListContent);
                var plb = go.GetComponent<PopupListButton>();
                plb.Hero.HeroID = i;
                plb.BodyText.text = h.Name;
                var heart = Store.Story[new Couple(i, Store.HeroQuest).IndexIn(6)];
                // Keeps one heart per story point and destroys the rest. With story 2 and five
                // heart images, hearts 2 to 4 are removed.
                for (var k = heart; k < plb.HeartImage.Length; k++) {
                    Destroy(plb.HeartImage[k].gameObject);
                }
                // The loop variable is shared by every pass of a C# for loop, so each click
                // handler captures its own copy. Without it, every button would see the final
                // value of i.
                var listIdx = i;
                plb.GetComponent<Button>().onClick.AddListener(() => {
                    result.Buddy = listIdx;
                    pageBack();
                });
                listItems.Add(go);
            }
            var back = Instantiate(ListBackButtonPrefab, ListContent);
            back.GetComponent<Button>().onClick.AddListener(() => {
                pageBack();
            });
            listItems.Add(back);
            // Slides both pages left by their own width over 0.2 s, bringing Page2 into view where
            // Page1 was.
            Page1.DOLocalMoveX(Page1.localPosition.x - Page1.rect.width, 0.2f);
            Page2.DOLocalMoveX(Page2.localPosition.x - Page2.rect.width, 0.2f);
            Audio.PlayOK();
        }

        /// <summary>
        /// Lists the dungeons the store owns, after a help row. Each row shows difficulty as the
        /// index plus 1 and records its index in Result.Dungeon.
        /// </summary>
        private void onDungeonClick() {
            var help = Instantiate(ListHelpPrefab, ListContent);
            help.GetComponent<PopupListHelpGO>().MessageText.text = "可以在商店购买目的地地下城";
            listItems.Add(help);
            for (var i = 0; i < Store.Dungeon.Length; i++) {
                if (!Store.Dungeon[i]) {
                    continue;
                }
                var go = Instantiate(ListItemButtonPrefab, ListContent);
                var plb = go.GetComponent<ListItemButton>();
                plb.IconImage.sprite = Resources.Load<Sprite>(string.Format("Icon/dungeon_{0}", i));
                plb.BodyText.text = LevelSO.Dungeon[i].Name;
                plb.DescText.text = string.Format("难度:{0}", i + 1);
                var listIdx = i;
                plb.GetComponent<Button>().onClick.AddListener(() => {
                    result.Dungeon = listIdx;
                    pageBack();
                });
                listItems.Add(go);
            }
            var back = Instantiate(ListBackButtonPrefab, ListContent);
            back.GetComponent<Button>().onClick.AddListener(() => {
                pageBack();
            });
            listItems.Add(back);
            Page1.DOLocalMoveX(Page1.localPosition.x - Page1.rect.width, 0.2f);
            Page2.DOLocalMoveX(Page2.localPosition.x - Page2.rect.width, 0.2f);
            Audio.PlayOK();
        }

        /// <summary>
        /// Lists the recipes the store owns. Each row shows required versus owned amounts for every
        /// material, and any amount the store lacks is shown in red.
        /// </summary>
        private void onCookClick() {
            var help = Instantiate(ListHelpPrefab, ListContent);
            help.GetComponent<PopupListHelpGO>().MessageText.text = "可以在商店购买料理食谱";
            listItems.Add(help);
            for (var cookIdx = 0; cookIdx < Store.Recipe.Length; cookIdx++) {
                if (!Store.Recipe[cookIdx]) {
                    continue;
                }
                var cook = LevelSO.Cook[cookIdx];
                var question = cook.MaterialNum();
                var go = Instantiate(ListCookButtonPrefab, ListContent);
                var plb = go.GetComponent<PopupCookListButton>();
                plb.CookImage.sprite = Resources.Load<Sprite>(string.Format("Cook/{0}", cookIdx));
                plb.NameText.text = cook.Name; 
                var noMaterial = new List<int>();
                // Any material slot past the recipe's material count is destroyed. For the others,
                // merit.Key is the material ID and merit.Value is the required amount.
                for (int mi = 0; mi < plb.MaterialImage.Length; mi++) {
                    if (mi >= question.Count) {
                        Destroy(plb.MaterialImage[mi]);
                        Destroy(plb.NumText[mi]);
                    } else {
                        var merit = question[mi];
                        plb.MaterialImage[mi].sprite = Resources.Load<Sprite>(string.Format("Material/{0}", merit.Key));
                        plb.NumText[mi].text = string.Format("{0}/{1}", merit.Value, Store.Material[merit.Key]);
                        if (merit.Value > Store.Material[merit.Key]) {
                            noMaterial.Add(mi);
                            plb.NumText[mi].color = Color.red;
                        }
                    }
                }
                var listIdx = cookIdx;
                plb.GetComponent<Button>().onClick.AddListener(() => {
                    // Clicking a recipe with missing materials shakes the short counts and beeps
                    // instead of selecting it.
                    if (noMaterial.Count > 0) {
                        foreach (var i in noMaterial) {
                            plb.NumText[i].transform.DOShakePosition(0.5f, 10f, 10, 0f, false, true);
                        }
                        Audio.PlayBeep();
                    } else {
                        result.Cook = listIdx;
                        pageBack();
                    }
                });
                listItems.Add(go);
            }
            var back = Instantiate(ListBackButtonPrefab, ListContent);
            back.GetComponent<PopupListHelpGO>().MessageText.text = "不卖料理";
            back.GetComponent<Button>().onClick.AddListener(() => {
                // This back button also clears the cook choice, so it works as the option to sell
                // no dish.
                result.Cook = -1;
                pageBack();
            });
            listItems.Add(back);
            Page1.DOLocalMoveX(Page1.localPosition.x - Page1.rect.width, 0.2f);
            Page2.DOLocalMoveX(Page2.localPosition.x - Page2.rect.width, 0.2f);
            Audio.PlayOK();
        }

        /// <summary>
        /// Rebuilds the quest slots with the new choice, then slides both pages back right. List
        /// items are destroyed only after the slide finishes, so they stay visible while moving.
        /// </summary>
        private void pageBack() {
            reloadQuest();
            Page1.DOLocalMoveX(Page1.localPosition.x + Page1.rect.width, 0.2f);
            Page2.DOLocalMoveX(Page2.localPosition.x + Page2.rect.width, 0.2f).OnComplete(() => {
                foreach (var item in listItems) {
                    Destroy(item);
                }
                listItems.Clear();
            });
            Audio.PlayOK();
        }

        /// <summary>
        /// Destroys and rebuilds the three quest slots. Unchosen slots use the generic button, and
        /// chosen ones show the buddy, dungeon or dish. Each slot reopens its own list when
        /// clicked.
        /// </summary>
        private void reloadQuest() {
            foreach (var item in questItems) {
                Destroy(item);
            }
            questItems.Clear();
            if (result.Buddy == -1) {
                var quest = Instantiate(QuestButtonPrefab, QuestContent);
                quest.GetComponent<PopupQuestButton>().BodyText.text = "介绍同行伙伴";
                quest.GetComponent<Button>().onClick.AddListener(onBuddyClick);
                questItems.Add(quest);
            } else {
                var quest = Instantiate(QuestBuddyButtonPrefab, QuestContent);
                var pqb = quest.GetComponent<PopupQuestBuddyButton>();
                pqb.Hero.HeroID = result.Buddy;
                pqb.NameText.text = Store.Hero[result.Buddy].Name;
                var heart = Store.Story[new Couple(Store.HeroQuest, result.Buddy).IndexIn(6)];
                for (var i = heart; i < pqb.HeartImage.Length; i++) {
                    Destroy(pqb.HeartImage[i]);
                }
                quest.GetComponent<Button>().onClick.AddListener(onBuddyClick);
                questItems.Add(quest);
            }
            if (result.Dungeon == -1) {
                var quest = Instantiate(QuestButtonPrefab, QuestContent);
                quest.GetComponent<PopupQuestButton>().BodyText.text = "推荐目的地地下城";
                quest.GetComponent<Button>().onClick.AddListener(onDungeonClick);
                questItems.Add(quest);
            } else {
                var quest = Instantiate(QuestDungeonButtonPrefab, QuestContent);
                var plb = quest.GetComponent<ListItemButton>();
                plb.IconImage.sprite = Resources.Load<Sprite>(string.Format("Icon/dungeon_{0}", result.Dungeon));
                plb.BodyText.text = LevelSO.Dungeon[result.Dungeon].Name;
                plb.DescText.text = string.Format("难度:{0}", result.Dungeon + 1);
                quest.GetComponent<Button>().onClick.AddListener(onDungeonClick);
                questItems.Add(quest);
            }
            if (result.Cook == -1) {
                var quest = Instantiate(QuestButtonPrefab, QuestContent);
                quest.GetComponent<PopupQuestButton>().BodyText.text = "卖料理";
                quest.GetComponent<Button>().onClick.AddListener(onCookClick);
                questItems.Add(quest);
            } else {
                var quest = Instantiate(QuestCookButtonPrefab, QuestContent);
                var pqcb = quest.GetComponent<PopupQuestCookButton>();
                pqcb.IconImage.sprite = Resources.Load<Sprite>(string.Format("Cook/{0}", result.Cook));
                var cook = LevelSO.Cook[result.Cook];
                pqcb.NameText.text = cook.Name;
                // One material icon is shown per ingredient in cook.Material, and any extra image
                // slots are destroyed.
                for (var i = 0; i < pqcb.MaterialImage.Length; i++) {
                    if (i >= cook.Material.Length) {
                        Destroy(pqcb.MaterialImage[i]);
                    } else {
                        pqcb.MaterialImage[i].sprite = Resources.Load<Sprite>(string.Format("Material/{0}", cook.Material[i]));
                    }
                }
                quest.GetComponent<Button>().onClick.AddListener(onCookClick);
                questItems.Add(quest);
            }
        }
    }

    /// <summary>
    /// Layout element that reports -1 for every size except flexibleHeight. Unity's layout system
    /// ignores -1 values, so layout groups share spare height based on Target's preferred height.
    /// With no Target, the flexible height is also -1.
    /// </summary>
    public class PopupQuestLayout: UIBehaviour, ILayoutElement {
        public RectTransform Target;
        public int LayoutPriority = 1;

        public float flexibleHeight { get {
            return Target == null ? -1 : LayoutUtility.GetPreferredHeight(Target);
        }}
        /// <summary>
        /// When several layout elements on one object report values, the one with the highest
        /// priority wins.
        /// </summary>
        public int layoutPriority { get {
            return LayoutPriority;
        }}

        public float minWidth { get { return -1; } }
        public float preferredWidth { get { return -1; } }
        public float flexibleWidth { get { return -1; } }

        public float minHeight { get { return -1; } }
        public float preferredHeight { get { return -1; } }

        public void CalculateLayoutInputHorizontal() {
        }

        public void CalculateLayoutInputVertical() {
        }
    }

    /// <summary>
    /// Holds the references that the quest and list builders fill in on each instantiated prefab.
    /// </summary>
    public class PopupQuestButton: MonoBehaviour {
        public Text BodyText;
    }

    public class PopupQuestCookButton: MonoBehaviour {
        public Image IconImage;
        public Text NameText;
        public Image[] MaterialImage;
    }

    public class PopupQuestBuddyButton: MonoBehaviour {
        public HeroIcon Hero;
        public Text NameText;
        public Image[] HeartImage;
    }

    public class PopupListButton: MonoBehaviour {
        public HeroIcon Hero;
        public Text BodyText;
        public Image[] HeartImage;
    }

    public class PopupListHelpGO: MonoBehaviour {
        public Image IconImage;
        public Text MessageText;
    }
}
