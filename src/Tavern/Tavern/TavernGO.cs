using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Tavern.Common;
using Tavern.Graph;
using Tavern.Popup;
using Tavern.Quest;
using Tavern.Social;

namespace Tavern.Tavern
{
	/// <summary>
	/// Root of the tavern scene, the first scene: moves the turn on, plays a due confession or the
	/// waiting hero's request, and opens the graph and the question-and-answer dialogs.
	/// </summary>
	public class TavernGO : MonoBehaviour
	{
		public GameObject PopupPrefab;
		public GameObject GraphPrefab;
		public GameObject QuestionPrefab;
		public GameObject AnswerPrefab;
		public StoreSO Store;

		private PopupImage popup;
		private PopupImage waiting;
		private GameObject graph;
		private Action focusDone;

		void Start()
		{
			Store.CheckStep();
			if (Store.HeroOffense != -1)
			{
				int offense = Store.HeroOffense;
				int defense = Store.HeroDefense;
				bool success = Store.Attack() == AttackResult.Success;
				openQuest(offense, defense, 0, 4, success);
			}
			else if (Store.Quest == StoreQuestState.Wait)
			{
				// Talk/quest speaks for hero {0}, the hero waiting this turn.
				string[] rows = Resources.Load<TextAsset>("Talk/quest").text.Split('\n');
				openPopup(rows.Select((e) => string.Format(e, Store.HeroQuest)).ToArray());
			}
		}

		public void OnClick()
		{
			if (popup == null)
			{
				return;
			}
			PopupImage.Result result = popup.Next();
			if (!result.Done)
			{
				return;
			}
			Destroy(popup.gameObject);
			popup = null;
			if (focusDone != null)
			{
				Action done = focusDone;
				focusDone = null;
				popup = waiting;
				if (popup != null)
				{
					popup.gameObject.SetActive(true);
				}
				done();
			}
			else if (result.Answer == 1)
			{
				// QuestComplete has already moved the couple's story on by one.
				int story = Store.Story[new Couple(Store.HeroQuest, result.Buddy).IndexIn(6)] - 1;
				openQuest(Store.HeroQuest, result.Buddy, result.Dungeon, story, Store.Quest == StoreQuestState.Success);
			}
		}

		public void OnGraphClick()
		{
			if (graph != null)
			{
				Destroy(graph);
				graph = null;
				return;
			}
			graph = Instantiate(GraphPrefab, transform);
			graph.GetComponent<GraphGO>().Parent = this;
		}

		public void OnQuestionClick()
		{
			QuestionGO question = Instantiate(QuestionPrefab, transform).GetComponent<QuestionGO>();
			question.FocusCallback = (q, a, done) =>
			{
				// An open request waits behind the answer. Talk rows are split on spaces, so the texts
				// keep theirs as full-width spaces.
				focusDone = done;
				waiting = popup;
				if (waiting != null)
				{
					waiting.gameObject.SetActive(false);
				}
				openPopup(new string[] { q.Replace(' ', '　'), a.Replace(' ', '　') });
			};
		}

		public void OnAnswerClick()
		{
			Instantiate(AnswerPrefab, transform);
		}

		private void openPopup(string[] script)
		{
			popup = Instantiate(PopupPrefab, transform).GetComponent<PopupImage>();
			popup.SetScript(script);
		}

		private void openQuest(int chief, int buddy, int dungeon, int story, bool success)
		{
			SwallowImage.ChiefID = chief;
			SwallowImage.BuddyID = buddy;
			SwallowImage.DungeonID = dungeon;
			SwallowImage.Story = story;
			SwallowImage.Success = success;
			SceneManager.LoadScene("quest");
		}
	}
}
