/*
 * Runs the answer-a-question dialog over the shared QandAServer store. On Start it picks the
 * queued question with the lowest sortKey that the player has not skipped recently, loads its post
 * and shows it. Committing pushes an answer, rewrites the queue entry's sortKey from the new
 * answer count and closes with CloseCallback(1). Retry pushes the current question back in the
 * queue and loads the next one. Skipped and answered post keys are kept with their time in
 * PlayerPrefs and hidden for ignoreSec. Post and Answer turn the store's nested dictionaries into
 * typed objects.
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
using SimpleJSON;

namespace Tavern.Social
{
    public class AnswerGO : MonoBehaviour
    {
        /// <summary>
        /// Receives 1 after an answer is sent and 0 when the player closes; it is not called when
        /// the queue has nothing to show.
        /// </summary>
        public System.Action<int> CloseCallback = (_)=>{};

        public GameObject LoadingGO;
        public GameObject ContentGO;
        public Text LoadingText;
        public Text QuestionText;
        public InputField AnswerInput;
        public BackKeySO BackStack;
        public CommonAudioSource Audio;

        /// <summary>
        /// Equals 43200; an ignored post shows again once its stored time plus this is no longer
        /// greater than Util.Now.
        /// </summary>
        const long ignoreSec = 12 /* 12時間 */ * 60 * 60;

        void Start()
        {
            StartCoroutine(stepLoading(0));
            fetchPostQueue();
            // Paired with the Pop in OnDestroy, so the back key closes this dialog only while it
            // exists.
            BackStack.Push(OnCloseClick);
        }

        void OnDestroy()
        {
            BackStack.Pop();
        }

        public void OnCommitClick()
        {
            // An empty answer is ignored and the dialog stays as it is.
            if (AnswerInput.text.Length == 0) {
                return;
            }
            LoadingGO.SetActive(true);
            ContentGO.SetActive(false);

            sendAnswer();

            if (Audio != null) {
                Audio.PlayUnlock();
            }
        }
        public void OnRetryClick()
        {
            LoadingGO.SetActive(true);
            ContentGO.SetActive(false);

            // Recorded before the queue is read again, so fetchPostQueue filters out the question
            // being skipped.
            ignoreTarget();

            var prm = new Dictionary<string, object>();
            var now = Util.Now;
            prm["mtime"] = now;
            // The answer count becomes a decimal prefix of the time, e.g. 2 answers at time 500
            // give 2500; an unanswered post gets the plain time, which moves it behind older
            // unanswered posts.
            if (targetPostAnswers > 0) {
                prm["sortKey"] = Int64.Parse($"{targetPostAnswers}{now}");
            } else {
                prm["sortKey"] = now;
            }
            QandAServer.Update($"queue/{targetPost}", prm);
            fetchPostQueue();

            if (Audio != null) {
                Audio.PlayOK();
            }
        }
        public void OnCloseClick()
        {
            CloseCallback(0);
            Destroy(gameObject);
            if (Audio != null) {
                Audio.PlayNG();
            }
        }

        /// <summary>
        /// Shows the waiting question with the least sortKey (fewest answers, then oldest) that is
        /// not ignored; with none left the dialog closes.
        /// </summary>
        void fetchPostQueue()
        {
            var now = Util.Now;
            QandAServer.Get("queue", (value) => {
                // A missing or non-dictionary value counts as an empty queue, and an empty queue
                // closes the dialog.
                var queue = (value as Dictionary<string, object>) ?? new Dictionary<string, object>();
                // Each entry's value must be a dictionary that holds sortKey; entries whose ignore
                // time is still within ignoreSec are skipped.
                var key = queue
                    .Where((e) => !(ignoreKeys.ContainsKey(e.Key) && ignoreKeys[e.Key] + ignoreSec > now))
                    .OrderBy((e) => Convert.ToInt64(((Dictionary<string, object>)e.Value)["sortKey"]))
                    .Select((e) => e.Key)
                    .FirstOrDefault();
                if (key != null) {
                    fetchPost(key);
                    return;
                }
                // Closing this way does not call CloseCallback.
                Destroy(gameObject);
            });
        }

        /// <summary>
        /// Key of the question on screen and its answer count at load time; sendAnswer and
        /// OnRetryClick both read these.
        /// </summary>
        string targetPost;
        int targetPostAnswers;

        void fetchPost(string key)
        {
            QandAServer.Get($"posts/{key}", (value) => {
                // The value is cast without a null check, so the key must still exist under posts.
                var post = Post.Parse((Dictionary<string, object>)value);
                targetPost = key;
                targetPostAnswers = post.answers.Count;
                QuestionText.text = post.question;
                LoadingGO.SetActive(false);
                ContentGO.SetActive(true);
            });
        }

        void sendAnswer()
        {
            // The token can be null, and the answer then records an empty string.
            Social.FcmToken((token) => {
                var answer = new Dictionary<string, object>();
                answer["body"] = AnswerInput.text;
                answer["by"] = token ?? String.Empty;
                QandAServer.Push($"posts/{targetPost}/answers", answer);
                var now = Util.Now;
                // Starts from the count read at load time plus this answer; e.g. 1 earlier answer
                // at time 500 gives answer 2 and sortKey 2500.
                var answers = targetPostAnswers + 1;
                var prm = new Dictionary<string, object>();
                prm["answer"] = answers;
                prm["mtime"] = now;
                prm["sortKey"] = Int64.Parse($"{answers}{now}");
                QandAServer.Update($"queue/{targetPost}", prm);
                // The answered post is hidden for ignoreSec, the same as a skipped one.
                ignoreTarget();
                CloseCallback(1);
                Destroy(gameObject);
            });
        }

        const string storeKey = "tavern_answer";
        Dictionary<string, long> ignoreKeys_;
        /// <summary>
        /// Parsed on first use from PlayerPrefs as comma-separated key:time pairs. A piece without
        /// exactly one colon, or with a non-numeric time, is dropped, so an empty stored string
        /// gives an empty map.
        /// </summary>
        Dictionary<string, long> ignoreKeys {
            get {
                if (ignoreKeys_ == null) {
                    ignoreKeys_ = new Dictionary<string, long>();
                    var ignoreString = PlayerPrefs.GetString(storeKey);
                    foreach (var s in ignoreString.Split(',')) {
                        var kv = s.Split(':');
                        long v;
                        if (kv.Length == 2 && Int64.TryParse(kv[1], out v)) {
                            ignoreKeys_[kv[0]] = v;
                        }
                    }
                }
                return ignoreKeys_;
            }
        }
        void ignoreTarget()
        {
            var now = Util.Now;
            // Adds or refreshes the current post and then saves only entries still inside the
            // window; expired entries stay in memory, but fetchPostQueue filters them out anyway.
            ignoreKeys[targetPost] = now;

            // 古いエントリを削除して文字列化
            var ideal = ",";
            var keys = ignoreKeys
                            .Where((e) => e.Value + ignoreSec > now)
                            .Select((e)=>$"{e.Key}:{e.Value}");
            var s = String.Join(ideal, keys);
            PlayerPrefs.SetString(storeKey, s);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Every 0.5 seconds shows Loading with 0 to 3 dots and restarts itself with the next count
        /// modulo 4; it keeps running until the object is destroyed.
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

    public class PostQueue
    {
        public long sortKey;
        public int answer;
        public long mtime;
    }

    public class Post
    {
        public string question = String.Empty;
        public string postBy = String.Empty;
        public Dictionary<string, Answer> answers;

        /// <summary>
        /// question is required while postBy and answers are optional; afterwards answers is never
        /// null and is empty when the key is absent.
        /// </summary>
        public static Post Parse(Dictionary<string, object> dic)
        {
            var post = new Post();
            post.question = dic["question"].ToString();
            post.postBy = dic.ContainsKey("postBy") ? dic["postBy"].ToString() : String.Empty;
            post.answers = new Dictionary<string, Answer>();
            if (dic.ContainsKey("answers")) {
                var answers = (Dictionary<string, object>)dic["answers"];
                foreach (var a in answers) {
                    post.answers[a.Key] = Answer.Parse((Dictionary<string, object>)a.Value);
                }
            }
            return post;
        }
    }

    public class Answer
    {
        public string body = String.Empty;
        public string by = String.Empty;
        public bool thanks;

        /// <summary>
        /// body is required; thanks is false when its key is missing and must be a bool when
        /// present.
        /// </summary>
        public static Answer Parse(Dictionary<string, object> dic)
        {
            var answer = new Answer();
            answer.body = dic["body"].ToString();
            answer.by = dic.ContainsKey("by") ? dic["by"].ToString() : String.Empty;
            answer.thanks = dic.ContainsKey("thanks") && (bool)dic["thanks"];
            return answer;
        }
    }
}
