/*
 * Plays a quest's talk scene; static fields set before the scene loads choose the two heroes, the
 * dungeon background, the story number and whether the quest succeeded. Start fades in from black,
 * loads the talk text for that pair and story as blocks, and either runs them or plays the intro
 * zoom first. startScript runs one block per call through the shared cursor: marker blocks play
 * tweens that call it again when they finish, and text blocks spawn a popup that OnClick advances.
 * Auto, skip and the log panel drive OnClick or rewind the popup, and the last block leads to the
 * result panel and then a scene load.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Tavern.Common;
using Tavern.Popup;

namespace Tavern.Quest {
    public class SwallowImage : MonoBehaviour {
        /// <summary>
        /// Static, so values set before this scene loads reach this instance; Start and loadScript
        /// read them.
        /// </summary>
        public static int BuddyID = 1;
        public static int ChiefID = 0;
        public static int DungeonID = 0;

        public static int Story = 0;
        public static bool Success = false;
        public static int BottomPadding = 0;

        public RectTransform ZoomTransform;
        public Image[] BgImage;
        public GameObject ChiefGO, BuddyGO;
        public GameObject MenuGO;
        public ScrollRect LogScroll;
        public Image AutoImage, SkipImage;
        public GameObject ResultGO;

        public GameObject PopupPrefab, LogPrefab;

        public StoreSO Store;
        public BackKeySO BackStack;
        public CommonAudioSource Audio;

        /// <summary>
        /// Marker lines in the talk file; each must equal a whole line exactly.
        /// </summary>
        private class Keyword {
            public const string success = "success";
            public const string fail = "fail";
            public const string fadein = "fadein";
            public const string fadeout = "fadeout";
        }

        // unchanged
        private const int zoomRate = 2;
        /// <summary>
        /// Seconds auto mode waits after a line finishes before advancing.
        /// </summary>
        private const float slowTime = 2.0f;

        // variables
        private bool scroll = false;
        /// <summary>
        /// Set only while a text block's popup is on screen; while it is null, as during a zoom,
        /// OnClick and onLogClick return before touching the popup.
        /// </summary>
        private GameObject popupGameObject;
        /// <summary>
        /// Blocks built by loadScript; cursor indexes the next block startScript will run.
        /// </summary>
        private List<List<string>> script;
        /// <summary>
        /// Index of the background image currently highest on screen, which Update moves to the
        /// bottom once it scrolls out.
        /// </summary>
        private int headBgIdx = 0;
        private bool skip, auto;
        /// <summary>
        /// The latest marker tween; while it plays, a click only speeds it up.
        /// </summary>
        private Sequence currentSeq;
        /// <summary>
        /// Time the current popup line finished; set to float.MaxValue after each advance so auto
        /// mode waits for the next LineDoneCallback.
        /// </summary>
        private float lineDoneAt;

        // state
        private int cursor = 0;
        /// <summary>
        /// Log entries in the order lines were shown; each entry's click knows its own index so
        /// onLogClick can trim everything after it.
        /// </summary>
        private List<GameObject> logs = new List<GameObject>();

        /// <summary>
        /// The overlay is made black before the one-frame yield, and all rect sizes are read after
        /// it.
        /// </summary>
        IEnumerator Start() {
            Image img = GetComponent<Image>();
            img.color = Color.black;

            yield return null;

            foreach (Image e in BgImage) {
                e.sprite = Resources.Load<Sprite>(string.Format("Dungeon/{0}", DungeonID));
            }

            // Ch,H の位置調整
            RectTransform rt = GetComponent<RectTransform>();
            Rect r = rt.rect;
            float frameHeight = r.height;

            float heroHeight = ChiefGO.GetComponent<RectTransform>().rect.height;

            ChiefGO.GetComponent<HeroIcon>().HeroID = ChiefID;
            ChiefGO.GetComponent<HeroIcon>().Down();

            BuddyGO.GetComponent<HeroIcon>().HeroID = BuddyID;
            BuddyGO.GetComponent<HeroIcon>().Down();

            RectTransform chiefRT = ChiefGO.GetComponent<RectTransform>();
            // Both heroes move up by half the frame plus half the hero height from their laid-out
            // spot; a frame 800 high and heroes 200 high give a shift of 500.
            chiefRT.localPosition += new Vector3(0.0f, (frameHeight + heroHeight) / 2, 0.0f);
            RectTransform buddyRT = BuddyGO.GetComponent<RectTransform>();
            buddyRT.localPosition += new Vector3(0.0f, (frameHeight + heroHeight) / 2, 0.0f);

            // The menu is shown again only in the callback after the fade, once the script has
            // been loaded.
            MenuGO.SetActive(false);

            VerticalLayoutGroup layout = LogScroll.content.GetComponent<VerticalLayoutGroup>();
            layout.padding.bottom += BottomPadding;

            // Overlay fades from black to clear over one second, then waits one more second before
            // loading the script.
            DOTween.Sequence()
                .Append(
                    img.DOFade(0.0f, 1.0f).SetEase(Ease.Linear)
                )
                .AppendInterval(1.0f)
                .AppendCallback(() => {
                    // True when the script contains a fadein marker, so the zoom plays at that
                    // marker; a script without one gets the zoom up front through fadein().
                    bool imgFadeOut = loadScript();
                    if (imgFadeOut) {
                        startScript();
                    } else {
                        fadein();
                    }
                    MenuGO.SetActive(true);
                });
        }

        void Update() {
            if (scroll) {
                // Backgrounds rise 200 units per second; once the head image has risen past its
                // own height it is placed just under the tail, the image before it in cyclic
                // order. With three images and head 0 the tail is 2, and head becomes 1.
                RectTransform headRt = BgImage[headBgIdx].rectTransform;
                Vector2 headPos = headRt.anchoredPosition;
                if (headPos.y > headRt.sizeDelta.y) {
                    RectTransform tailRt = BgImage[(headBgIdx + BgImage.Length - 1) % BgImage.Length].rectTransform;
                    headRt.anchoredPosition = tailRt.anchoredPosition + new Vector2(0, -tailRt.sizeDelta.y);
                    headBgIdx = (headBgIdx + 1) % BgImage.Length;
                }

                Vector2 diff = new Vector2(0.0f, 200.0f * Time.deltaTime);
                foreach (Image e in BgImage) {
                    e.rectTransform.anchoredPosition += diff;
                }
            }

            // Skip advances once per frame; auto advances once slowTime seconds have passed since
            // the line finished.
            if (skip) {
                OnClick();
            }
            if (auto) {
                if (Time.time - slowTime > lineDoneAt) {
                    OnClick();
                }
            }
        }

        public void OnClick() {
            // A running marker tween is only sped up tenfold; the click advances nothing.
            if (currentSeq != null && currentSeq.IsPlaying()) {
                currentSeq.timeScale = 10.0f;
                return;
            }

            if (popupGameObject == null) {
                return;
            }

            PopupImage pu = popupGameObject.GetComponent<PopupImage>();
            // Next moves the popup on; Done means its block has ended, so the next block or the
            // result panel follows.
            if (pu.Next().Done) {
                Destroy(popupGameObject);
                popupGameObject = null;
                if (cursor < script.Count) {
                    startScript();
                } else {
                    // fade out then end
                    Image img = GetComponent<Image>();
                    // Only half-darkens, so the scene stays visible behind the result panel.
                    img.DOFade(0.5f, 0.2f);
                    this.ResultGO.SetActive(true);
                    ResultGO r = this.ResultGO.GetComponent<ResultGO>();
                    r.ChiefID = ChiefID;
                    r.BuddyID = BuddyID;
                    r.Success = Success;
                    // The result panel gets the number of the story after this one.
                    r.Story = Story + 1;
                    // Runs when the result panel calls back: a full fade to black, a one-second
                    // pause, then the tutorial scene if the store's tutorial flag is set,
                    // otherwise the tavern.
                    r.Callback = () => {
                        this.ResultGO.SetActive(false);
                        DOTween.Sequence()
                            .Append(
                                img.DOFade(1.0f, 1f).SetEase(Ease.Linear)
                            )
                            .AppendInterval(1.0f)
                            .AppendCallback(() => {
                                if (Store.TutorialQuest) {
                                    SceneManager.LoadScene("tutorial");
                                    return;
                                }
                                SceneManager.LoadScene("tavern");
                            });
                    };
                }
            }
            // Reset after every advance that reaches the popup, so auto waits for the next line to
            // finish instead of firing again on the next frame.
            lineDoneAt = float.MaxValue;
        }

        public void OnAutoClick() {
            // Ignored while the log panel is open.
            if (LogScroll.IsActive()) {
                return;
            }

            auto = ! auto;
            skip = false;
            setAutoSkipColor();

            if (auto) {
                // If a line has already finished, the two-second wait restarts from this click
                // instead of advancing on the next frame.
                if (lineDoneAt < float.MaxValue) {
                    lineDoneAt = Time.time;
                }
            }

            if (auto) {
                Audio.PlayOK();
            } else {
                Audio.PlayNG();
            }
        }

        public void OnSkipClick() {
            if (LogScroll.IsActive()) {
                return;
            }

            skip = ! skip;
            auto = false;
            setAutoSkipColor();

            if (skip) {
                Audio.PlayOK();
            } else {
                Audio.PlayNG();
            }
        }

        public void OnLogClick() {
            auto = false;
            skip = false;
            // Opening or closing the log stops auto and skip.
            LogScroll.gameObject.SetActive(! LogScroll.gameObject.activeSelf);
            setAutoSkipColor();

            if (LogScroll.IsActive()) {
                Audio.PlayOK();
                // Registers this toggle so the back key closes the log; closing pops it again,
                // keeping pushes and pops paired.
                BackStack.Push(new System.Action(OnLogClick));
            } else {
                Audio.PlayNG();
                BackStack.Pop();
            }
        }

        private void setAutoSkipColor() {
            AutoImage.color = auto ? Color.magenta : Color.white;
            SkipImage.color = skip ? Color.magenta : Color.white;
        }

        /// <summary>
        /// Builds the script as blocks: text blocks, with each fadein or fadeout marker as its own
        /// one-line block, always followed by a new text block; text blocks left empty are dropped,
        /// so a file may open with a marker. Returns whether any fadein was found.
        /// </summary>
        private bool loadScript() {
            Couple c = new Couple(ChiefID, BuddyID);
            // The path is "Talk/" followed by the Couple's Chief and Buddy values, an underscore
            // and the story number.
            string talkFile = string.Format("Talk/{0}{1}_{2}", c.Chief, c.Buddy, Story);

            StringReader reader = new StringReader(Resources.Load<TextAsset>(talkFile).text);
            script = new List<List<string>>();

            List<string> scriptElem = new List<string>();
            script.Add(scriptElem);

            bool imgFadeIn = false;
            while (reader.Peek() > -1) { // -1 <=> EOF
                string line = reader.ReadLine();
                // On failure the lines after "success" are skipped up to and including the next
                // line starting with "fail", so the failure text is read; on success they are kept
                // and reading stops at "fail". A file is laid out as common text, success, success
                // text, fail, then failure text last.
                if (line.Equals(Keyword.success)) {
                    if (! Success) {
                        while (! line.StartsWith("fail")) {
                            line = reader.ReadLine();
                        }
                    }
                }
                else if (line.Equals(Keyword.fail)) {
                    if (Success) {
                        break;
                    }
                }
                else if (line.Equals(Keyword.fadeout) || line.Equals(Keyword.fadein)) {
                    script.Add(new List<string>{ line });

                    scriptElem = new List<string>();
                    script.Add(scriptElem);

                    if (line.Equals(Keyword.fadein)) {
                        imgFadeIn = true;
                    }
                }
                else {
                    scriptElem.Add(line);
                }
            }
            // Drops empty text blocks, such as the one opened before a leading marker or between
            // two markers.
            script.RemoveAll((e) => e.Count == 0);
            return imgFadeIn;
        }

        private void startScript() {
            RectTransform chiefRT = ChiefGO.GetComponent<RectTransform>();

            // After a last marker with no line behind it, cursor is past the last block and this
            // index throws, so the last marker in the file has to be followed by at least one line.
            if (script[cursor][0].Equals(Keyword.fadein)) {
                // fadein's tween ends by calling startScript; cursor++ below has already run by
                // then, so that call reads the following block.
                fadein();
            }
            else if (script[cursor][0].Equals(Keyword.fadeout)) {
                RectTransform rt = GetComponent<RectTransform>();
                Rect r = rt.rect;
                float frameHeight = r.height;
                float chiefHeight = chiefRT.rect.height;

                // zoomRate is both the scale and the duration in seconds: zoom back to 1 over 2
                // seconds, stop scrolling, move both heroes down to half the frame plus half the
                // chief's height below centre, then run the next block.
                currentSeq = DOTween.Sequence()
                    .Append(
                        ZoomTransform.DOScale(1.0f, zoomRate).SetEase(Ease.Linear)
                    )
                    .AppendCallback(() => {
                        scroll = false;
                    })
                    .Append(
                        chiefRT.DOLocalMoveY(- (frameHeight + chiefHeight) / 2, zoomRate).SetEase(Ease.Linear)
                    )
                    .Join(
                        BuddyGO.GetComponent<RectTransform>().DOLocalMoveY(- (frameHeight + chiefHeight) / 2, zoomRate).SetEase(Ease.Linear)
                    )
                    .OnComplete(startScript);
            }
            else {
                popupGameObject = Instantiate(PopupPrefab, transform);
                PopupImage pu = popupGameObject.GetComponent<PopupImage>();
                // The arrow's x for a speaker is twice that hero's local x; any other speaker gets
                // 0.
                pu.ArrowX = (int talker, string arrow) => {
                    if (talker == ChiefID) {
                        Vector3 pos = chiefRT.localPosition;
                        return pos.x * 2;
                    }
                    if (talker == BuddyID) {
                        return BuddyGO.GetComponent<RectTransform>().localPosition.x * 2;
                    }
                    return 0.0f;
                };

                // Copied per block so each log entry's click returns to the block it came from,
                // even after cursor has moved on.
                int cursorAt = cursor;
                pu.LineStartCallback = (line, idx) => {
                    GameObject go = Instantiate(LogPrefab, LogScroll.content);
                    Dictionary<string, string> _ = new Dictionary<string, string>();
                    go.GetComponent<TalkerGO>().Apply(line, _, _);

                    Transform body = go.transform.Find("text/body");
                    body.GetComponent<Text>().text = line.Text;

                    // The popup line index and the entry's own position in logs, used by
                    // onLogClick to replay and trim.
                    int lineAt = idx;
                    int logAt = logs.Count;
                    go.GetComponent<Button>().onClick.AddListener(() => {
                        onLogClick(cursorAt, lineAt, logAt);
                    });

                    logs.Add(go);
                };
                // Starts auto mode's timer for this line.
                pu.LineDoneCallback = () => {
                    lineDoneAt = Time.time;
                };
                pu.SetScript(script[cursor].ToArray(), 0);
            }

            // The cursor advances right away for all three kinds of block, before any tween
            // finishes.
            cursor++;
        }

        private void fadein() {
            RectTransform chiefRT = ChiefGO.GetComponent<RectTransform>();
            // Heroes move to a local y of half the chief's own height plus 24; then scrolling
            // starts and the zoom reaches zoomRate times scale over zoomRate seconds before the
            // next block runs.
            float frameHeight = chiefRT.rect.height;

            currentSeq = DOTween.Sequence()
                .Append(
                    DOTween.Sequence()
                        .Join(
                            chiefRT.DOLocalMoveY(frameHeight / 2 + 24, zoomRate).SetEase(Ease.Linear)
                        )
                        .Join(
                            BuddyGO.GetComponent<RectTransform>().DOLocalMoveY(frameHeight / 2 + 24, zoomRate).SetEase(Ease.Linear)
                        )
                )
                .AppendCallback(() => {
                    scroll = true;
                })
                .Append(
                    ZoomTransform.DOScale(new Vector3(zoomRate, zoomRate, 1.0f), zoomRate).SetEase(Ease.Linear)
                )
                .AppendCallback(startScript);
        }

        private void onLogClick(int cursorAt, int lineAt, int logAt) {
            LogScroll.gameObject.SetActive(false);
            // Pops the entry OnLogClick pushed when it opened the panel.
            BackStack.Pop();

            if (popupGameObject == null) {
                return;
            }

            // Entries from logAt on are destroyed because the replay recreates them through
            // LineStartCallback; with logAt 10, entries 0 to 9 remain.
            while (logs.Count > logAt) {
                Destroy(logs[logs.Count - 1]);
                logs.RemoveAt(logs.Count - 1);
            }

            PopupImage pu = popupGameObject.GetComponent<PopupImage>();
            pu.SetScript(script[cursorAt].ToArray(), lineAt);

            // The block after the replayed one comes next, so blocks already seen run again.
            cursor = cursorAt + 1;
        }
    }
}
