/*
 * Runs the ask-a-question dialog. If PlayerPrefs holds the key of a question the player posted,
 * that post and its answers are loaded from QandAServer and listed. Otherwise, or if the post no
 * longer exists, the question form is shown. Sending pushes the post, creates its queue entry with
 * zero answers and stores the new key, so the next opening shows that post. Tapping an answer
 * hides the dialog and hands the question and answer to FocusCallback, whose done action shows the
 * dialog again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

using Tavern;
using Tavern.Common;

namespace Tavern.Social
{
    public class QuestionGO : MonoBehaviour
    {
        public GameObject LoadingGO;
        public GameObject ContentGO;
        public Text LoadingText;
        public Text TitleText;
        public InputField QuestionInput;
        public ScrollRect QandAScroll;
        public Text QuestionText;
        public Text AnswerText;
        public Text SubmitText;
        public GameObject AnswerPrefab;
        /// <summary>
        /// Receives the question, the chosen answer and an action that reactivates this dialog.
        /// </summary>
        public System.Action<string, string, System.Action> FocusCallback = (string q, string a, System.Action done)=>{};
        public System.Action<bool> CloseCallback = (_)=>{};
        public BackKeySO BackStack;
        public CommonAudioSource Audio;

        void Start()
        {
            StartCoroutine(stepLoading(0));
            fetchPost();
            BackStack.Push(OnCloseClick);
        }

        void OnDestroy()
        {
            BackStack.Pop();
        }

        public void OnCommitClick()
        {
            // The same button submits while the form is visible and otherwise switches from the
            // post view to the form.
            if (QuestionInput.IsActive()) {
                if (QuestionInput.text.Length == 0) {
                    return;
                }
                LoadingGO.SetActive(true);
                ContentGO.SetActive(false);
                sendPost();
                if (Audio != null) {
                    Audio.PlayUnlock();
                }
            } else {
                showForm();
                if (Audio != null) {
                    Audio.PlayOK();
                }
            }
        }

        /// <summary>
        /// Holds the key of the player's latest question; a new post overwrites it.
        /// </summary>
        const string storeKey = "tavern_question";

        void sendPost()
        {
            Social.FcmToken((token) => {
                var post = new Dictionary<string, object>();
                post["question"] = QuestionInput.text;
                post["postBy"] = token ?? String.Empty;
                // The key returned by Push names both the post and its queue entry.
                var key = QandAServer.Push("posts", post);
                var now = Util.Now;
                var queue = new Dictionary<string, object>();
                // With no answer-count prefix, the key is the plain time, so a new question sorts
                // among the other unanswered ones by age.
                queue["sortKey"] = now;
                queue["answer"] = 0;
                queue["mtime"] = now;
                QandAServer.Update($"queue/{key}", queue);
                PlayerPrefs.SetString(storeKey, key);
                PlayerPrefs.Save();
                ContentGO.SetActive(true);
                LoadingGO.SetActive(false);
                // The local dictionary has no answers key, so the fresh post is shown with an
                // empty answer list.
                showPost(Post.Parse(post));
            });
        }

        public void OnCloseClick()
        {
            CloseCallback(false);
            Destroy(gameObject);
            if (Audio != null) {
                Audio.PlayNG();
            }
        }

        void fetchPost()
        {
            // 投稿済みなら自分の投稿と回答を見せる
            var key = PlayerPrefs.GetString(storeKey);
            if (key.Length > 0) {
                QandAServer.Get($"posts/{key}", (value) => {
                    ContentGO.SetActive(true);
                    LoadingGO.SetActive(false);
                    // A null value means the stored post no longer exists, so the form is offered
                    // instead.
                    if (value != null) {
                        showPost(Post.Parse((Dictionary<string, object>)value));
                    } else {
                        showForm();
                    }
                });
                return;
            }
            //通常は投稿するフォームを見せる
            ContentGO.SetActive(true);
            LoadingGO.SetActive(false);
            showForm();
        }

        void showForm()
        {
            // Title and button label for the form state; showPost sets the labels for the post
            // state.
            TitleText.text = "征求意见";
            QuestionInput.gameObject.SetActive(true);
            QandAScroll.gameObject.SetActive(false);
            SubmitText.text = "发送";
        }

        void showPost(Post post)
        {
            TitleText.text = "聊过的烦恼";
            QuestionInput.gameObject.SetActive(false);
            QandAScroll.gameObject.SetActive(true);
            QuestionText.text = post.question;
            if (post.answers.Count > 0) {
                AnswerText.text = "大家的回答";
                QuestionAnswerItem lastItem = null;
                // Each answer gets a row under the scroll content; the click handler captures that
                // row's item so it can read its text.
                foreach (var a in post.answers) {
                    var o = Instantiate(AnswerPrefab, QandAScroll.content.transform);
                    var item = o.GetComponent<QuestionAnswerItem>();
                    item.BodyText.text = a.Value.body;
                    o.GetComponent<Button>().onClick.AddListener(()=>{
                        gameObject.SetActive(false);
                        FocusCallback(post.question, item.BodyText.text, () => {
                            gameObject.SetActive(true);
                        });
                        if (Audio != null) {
                            Audio.PlayOK();
                        }
                    });
                    lastItem = item;
                }
                // The last row's bar is hidden, so bars only appear between rows.
                lastItem.BarImage.gameObject.SetActive(false);
            } else {
                AnswerText.text = "无人回答";
            }
            SubmitText.text = "征求新的意见";
        }

        /// <summary>
        /// Uses the same dot animation as the answer dialog, every 0.5 seconds and cycling through
        /// 0 to 3 dots.
        /// </summary>
        IEnumerator stepLoading(int counter)
        {
            yield return new WaitForSeconds(0.5f);
            var sb = new StringBuilder("Loading");
            for (var i = 0; i < counter; i++) {
                sb.Append(".");
            }
            LoadingText.text = sb.ToString();
            StartCoroutine(stepLoading((counter+1)%4));
        }
    }
}
