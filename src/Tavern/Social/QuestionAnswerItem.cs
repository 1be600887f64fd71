/*
 * Holds the text and separator bar of one answer row that QuestionGO fills in.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Social
{
    public class QuestionAnswerItem : MonoBehaviour
    {
        public Text BodyText;
        public Image BarImage;
    }
}
