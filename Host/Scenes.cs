// The scenes and prefabs as the Unity editor would hold them, built in code: one builder gives a
// component's public UI fields objects of their own, then a few lines a scene set sizes,
// positions, prefabs and the buttons' wiring.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Tavern.Common;
using Tavern.Graph;
using Tavern.Popup;
using Tavern.Quest;
using Tavern.Ralvaro;
using Tavern.Social;
using Tavern.Tavern;

namespace Host
{
	/// <summary>
	/// Builds the scene hierarchy in code: Build makes an inactive root with the shared audio, and
	/// Tavern or Quest lays out that scene's objects. Make and Fill populate each component's empty
	/// UI fields with child objects. Wire turns objects into clickable buttons that Game can list
	/// and press.
	/// </summary>
	public static class Scenes
	{
		/// <summary>
		/// Half-width of the visible area: Game.walk drops any object whose summed local x reaches
		/// ±512. It is also the default width given to made objects.
		/// </summary>
		public const float Width = 512;
		/// <summary>
		/// Holder for prefabs in the current root; set anew on every Build. The holder stays
		/// inactive, so anything made under it is never active until a scene script instantiates
		/// it.
		/// </summary>
		static Transform prefabs;
		/// <summary>
		/// Array lengths by field name, 3 when absent: Hero and HeroName get 6 entries each, which
		/// the graph's six-hero loop indexes.
		/// </summary>
		static readonly Dictionary<string, int> sizes = new Dictionary<string, int> { { "Hero", 6 }, { "HeroName", 6 }, { "HeartImage", 5 }, { "BgImage", 2 }, { "LikeImage", 5 }, { "DislikeImage", 5 } };
		/// <summary>
		/// The current root's sound component; Fill hands it to every CommonAudioSource field, so
		/// Build sets it before laying out the scene.
		/// </summary>
		static CommonAudioSource audio;

		/// <summary>
		/// Runs on boot and again on every scene load through Game's sceneLoaded handler.
		/// Game.Store, Level and BackStack must already exist, because Fill copies them into
		/// fields.
		/// </summary>
		public static void Build(string name)
		{
			// Built inactive and then shown, so Awake and OnEnable see the wired fields as in Unity.
			var root = new GameObject(name);
			root.SetActive(false);
			var holder = new GameObject("prefabs");
			holder.SetActive(false);
			holder.transform.SetParent(root.transform);
			prefabs = holder.transform;
			root.AddComponent<CanvasScaler>();
			root.AddComponent<TavernCanvasScaler>();
			// CommonAudioSource plays through the AudioSource on its own object, so both sit on
			// the root.
			root.AddComponent<AudioSource>();
			audio = root.AddComponent<CommonAudioSource>();
			audio.OK = new AudioClip("ok");
			audio.NG = new AudioClip("ng");
			audio.Beep = new AudioClip("beep");
			audio.Money = new AudioClip("money");
			audio.Unlock = new AudioClip("unlock");
			// Any name other than "quest" builds the tavern.
			if (name == "quest")
			{
				Quest(root.transform);
			}
			else
			{
				Tavern(root.transform);
			}
			root.SetActive(true);
		}

		/// <summary>
		/// The full-screen "tap" button has no label, so Look lists it by object name alone. The
		/// four prefab fields are set here because Fill skips names ending in Prefab.
		/// </summary>
		static void Tavern(Transform root)
		{
			var tavern = Make<TavernGO>("tap", root, 0, 0, Width, 900);
			Wire(tavern, null, tavern, "OnClick");
			tavern.PopupPrefab = Popup();
			tavern.GraphPrefab = Graph(tavern);
			tavern.QuestionPrefab = Question();
			tavern.AnswerPrefab = Answer();
			Wire(Make<Image>("graph", root, -150, -400, 100, 60), "关系图", tavern, "OnGraphClick");
			Wire(Make<Image>("question", root, 0, -400, 100, 60), "征求意见", tavern, "OnQuestionClick");
			Wire(Make<Image>("answer", root, 150, -400, 100, 60), "回答烦恼", tavern, "OnAnswerClick");
			Make<ToastGO>("toast", root, 0, 300, 300, 60);
			var timeline = Make<TimelineGO>("timeline", root, 0, 200, 400, 300);
			// Three items, matching Fill's default array size. They are stacked 60 apart under the
			// scroll content: y = 0, -60, -120.
			for (int i = 0; i < 3; i++)
			{
				timeline.TimelineItems[i].transform.SetParent(timeline.TimelineScroll.content);
				place(timeline.TimelineItems[i].transform, 0, -60 * i, 400, 60);
			}
			Wire(Make<Image>("sns", timeline.TimelineScroll.transform, 0, 150, 100, 40), "搜索", timeline, "OnTwitterClick");
		}

		/// <summary>
		/// The whole screen again acts as a tap target. The backgrounds are moved under
		/// ZoomTransform, and the second one is placed one screen (900) below the first.
		/// </summary>
		static void Quest(Transform root)
		{
			var swallow = Make<SwallowImage>("tap", root, 0, 0, Width, 900);
			swallow.gameObject.AddComponent<Image>();
			Wire(swallow, null, swallow, "OnClick");
			foreach (Image bg in swallow.BgImage)
			{
				bg.transform.SetParent(swallow.ZoomTransform);
			}
			place(swallow.BgImage[1].transform, 0, -900, Width, 900);
			hero(swallow.ChiefGO, swallow.ZoomTransform, -100);
			hero(swallow.BuddyGO, swallow.ZoomTransform, 100);
			swallow.AutoImage.transform.SetParent(swallow.MenuGO.transform);
			swallow.SkipImage.transform.SetParent(swallow.MenuGO.transform);
			Wire(swallow.AutoImage, "自动", swallow, "OnAutoClick");
			Wire(swallow.SkipImage, "跳过", swallow, "OnSkipClick");
			Wire(Make<Image>("log", swallow.MenuGO.transform, 0, 0, 100, 40), "记录", swallow, "OnLogClick");
			swallow.LogScroll.content.gameObject.AddComponent<VerticalLayoutGroup>();
			// The log and result panels start hidden. Their scripts or buttons turn them on later.
			swallow.LogScroll.gameObject.SetActive(false);
			var result = swallow.ResultGO.AddComponent<ResultGO>();
			// ResultGO is added to an existing object rather than made through Make, so it needs
			// its own Fill.
			Fill(result);
			Wire(result, null, result, "OnClick");
			swallow.ResultGO.SetActive(false);
			swallow.PopupPrefab = Popup();
			// Log line prefab: a TalkerGO row with a Button, plus a child "text" holding the Text
			// "body".
			var log = Make<TalkerGO>("line", prefabs, 0, 0, Width, 60);
			log.gameObject.AddComponent<Button>();
			var text = new GameObject("text");
			text.transform.SetParent(log.transform);
			Make<Text>("body", text.transform, 0, 0, 400, 60);
			swallow.LogPrefab = log.gameObject;
		}

		/// <summary>
		/// The GameObject came from Fill as a bare RectTransform object. It gets a HeroIcon, whose
		/// images and Store are then filled, and is sized 128 by 128.
		/// </summary>
		static void hero(GameObject go, Transform parent, float x)
		{
			go.transform.SetParent(parent);
			Fill(go.AddComponent<HeroIcon>());
			place(go.transform, x, 0, 128, 128);
		}

		static GameObject Popup()
		{
			var popup = Make<PopupImage>("popup", prefabs, 0, -250, Width, 300);
			// The TalkerGO shares the popup's object, and its fields are filled like the popup's.
			Fill(popup.gameObject.AddComponent<TalkerGO>());
			foreach (Component c in new Component[] { popup.MessageText, popup.PromptImage, popup.QuestScroll, popup.Answer1Button, popup.Answer2Button, popup.ArrowImage, popup.video.transform })
			{
				c.transform.SetParent(popup.Page1);
			}
			popup.QuestContent.SetParent(popup.QuestScroll.transform);
			popup.ListContent.SetParent(popup.Page2);
			popup.Answer1Text.transform.SetParent(popup.Answer1Button.transform);
			popup.Answer2Text.transform.SetParent(popup.Answer2Button.transform);
			// Both answers call one method, told apart by the argument 0 or 1.
			popup.Answer1Button.onClick.AddPersistentListener(popup, "OnClickAnswer", 0);
			popup.Answer2Button.onClick.AddPersistentListener(popup, "OnClickAnswer", 1);
			popup.QuestButtonPrefab = Item<PopupQuestButton>("quest");
			popup.QuestBuddyButtonPrefab = Item<PopupQuestBuddyButton>("buddy");
			popup.QuestDungeonButtonPrefab = Item<ListItemButton>("dungeon");
			popup.QuestCookButtonPrefab = Item<PopupQuestCookButton>("cook");
			popup.ListBuddyButtonPrefab = Item<PopupListButton>("buddy");
			popup.ListItemButtonPrefab = Item<ListItemButton>("item");
			popup.ListCookButtonPrefab = Item<PopupCookListButton>("cook");
			var back = Item<PopupListHelpGO>("back");
			// The help row's own text, a direct child of the button, doubles as the label Game
			// reads.
			back.GetComponent<PopupListHelpGO>().MessageText.text = "返回";
			popup.ListBackButtonPrefab = back;
			popup.ListHelpPrefab = Make<PopupListHelpGO>("help", prefabs, 0, 0, Width, 40).gameObject;
			return popup.gameObject;
		}

		/// <summary>
		/// The six heroes sit on a circle of radius 180, starting at the top and going clockwise.
		/// With sin for x and cos for y, hero 0 is at (0, 180) and hero 1 at about (155.9, 90).
		/// Each hero gets a Button, with its name text beneath it.
		/// </summary>
		static GameObject Graph(TavernGO tavern)
		{
			var graph = Make<GraphGO>("graph", prefabs, 0, 0, Width, 900);
			place(graph.Page1, 0, 0, Width, 900);
			place(graph.Page2, 0, 0, Width, 900);
			graph.DotsGO.transform.SetParent(graph.Page1);
			for (int i = 0; i < 6; i++)
			{
				double angle = Math.PI * 2 * i / 6;
				place(graph.Hero[i].transform, (float)(180 * Math.Sin(angle)), (float)(180 * Math.Cos(angle)), 96, 96);
				graph.Hero[i].transform.SetParent(graph.Page1);
				graph.Hero[i].gameObject.AddComponent<Button>();
				graph.HeroName[i].transform.SetParent(graph.Hero[i].transform);
			}
			var detail = graph.Page2.gameObject.AddComponent<HeroDetailGO>();
			Fill(detail);
			Wire(Make<Image>("back", graph.Page2, -200, 400, 60, 40), "返回", graph, "OnBackClick");
			// The edit and social buttons get no label of their own. HeroDetailGO's texts are
			// moved under them and serve as their labels. Find returns the first child with that
			// name, here the one just made.
			Wire(Make<Image>("edit", graph.Page2, -100, -300, 150, 40), null, graph, "OnEditClick").GetComponent<Image>();
			detail.EditText.transform.SetParent(graph.Page2.Find("edit"));
			Wire(Make<Image>("social", graph.Page2, 100, -300, 150, 40), null, graph, "OnSocialClick");
			detail.SocialText.transform.SetParent(graph.Page2.Find("social"));
			graph.DotPrefab = Make<Image>("dot", prefabs, 0, 0, 8, 8).gameObject;
			graph.HeartPrefab = Make<GraphHeartGO>("heart", prefabs, 0, 0, 80, 30).gameObject;
			var edit = Make<EditNameGO>("editName", prefabs, 0, 0, Width, 900);
			Wire(Make<Image>("ok", edit.transform, 0, -200, 100, 40), "确定", edit, "OnOKClick");
			graph.EditNamePrefab = edit.gameObject;
			var pick = Make<PickGO>("pick", prefabs, 0, 0, Width, 900);
			pick.ItemPrefab = Item<PickItem>("user");
			Wire(Make<Image>("search", pick.transform, 150, 400, 80, 40), "搜索", pick, "OnSearchClick");
			Wire(Make<Image>("clear", pick.transform, 0, -400, 80, 40), "解除", pick, "OnClearClick");
			Wire(Make<Image>("back", pick.transform, -200, 400, 60, 40), "返回", pick, "OnBackClick");
			graph.PickPrefab = pick.gameObject;
			return graph.gameObject;
		}

		static GameObject Question()
		{
			// The dialog is 480 by 800, inside the ±512 cut-off.
			var question = Make<QuestionGO>("questionDialog", prefabs, 0, 0, 480, 800);
			var content = question.ContentGO.transform;
			foreach (Component c in new Component[] { question.TitleText, question.QuestionInput, question.QandAScroll })
			{
				c.transform.SetParent(content);
			}
			question.LoadingText.transform.SetParent(question.LoadingGO.transform);
			question.QuestionText.transform.SetParent(question.QandAScroll.transform);
			question.AnswerText.transform.SetParent(question.QandAScroll.transform);
			// The scroll's content is moved after the question and answer texts. The depth-first
			// walk follows child order, so Look shows those two texts before the answer items.
			question.QandAScroll.content.SetAsLastSibling();
			var submit = Wire(Make<Image>("submit", content, 0, -350, 200, 40), null, question, "OnCommitClick");
			question.SubmitText.transform.SetParent(submit.transform);
			Wire(Make<Image>("close", question.transform, 200, 380, 40, 40), "关闭", question, "OnCloseClick");
			question.AnswerPrefab = Item<QuestionAnswerItem>("answer");
			return question.gameObject;
		}

		static GameObject Answer()
		{
			var answer = Make<AnswerGO>("answerDialog", prefabs, 0, 0, 480, 800);
			var content = answer.ContentGO.transform;
			answer.QuestionText.transform.SetParent(content);
			answer.AnswerInput.transform.SetParent(content);
			answer.LoadingText.transform.SetParent(answer.LoadingGO.transform);
			Wire(Make<Image>("commit", content, 100, -350, 150, 40), "回答", answer, "OnCommitClick");
			Wire(Make<Image>("retry", content, -100, -350, 150, 40), "换一个", answer, "OnRetryClick");
			Wire(Make<Image>("close", answer.transform, 200, 380, 40, 40), "关闭", answer, "OnCloseClick");
			return answer.gameObject;
		}

		/// <summary>A prefab with a Button on its root, as list items are.</summary>
		static GameObject Item<T>(string name) where T : Component
		{
			// A Button on the row's root lets Game list and click it like any other button.
			var item = Make<T>(name, prefabs, 0, 0, Width, 60);
			item.gameObject.AddComponent<Button>();
			return item.gameObject;
		}

		/// <summary>Gives c's object a Button that calls target's method as the scene wires it, and a
		/// label when one is given.</summary>
		static Button Wire(Component c, string label, MonoBehaviour target, string method)
		{
			// Only the persistent listener is added. The optional label is a Text child 100 by 40
			// at the centre, which Game.Label finds as a direct child.
			var button = c.gameObject.AddComponent<Button>();
			button.onClick.AddPersistentListener(target, method);
			if (label != null)
			{
				Make<Text>("label", c.transform, 0, 0, 100, 40).text = label;
			}
			return button;
		}

		/// <summary>
		/// GetComponent first lets T be a component the new object already carries, such as the
		/// RectTransform used for GameObject fields, instead of adding a second one. Fill on the
		/// result is what makes population recursive.
		/// </summary>
		public static T Make<T>(string name, Transform parent, float x, float y, float w, float h) where T : Component
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent);
			place(go.transform, x, y, w, h);
			T c = go.GetComponent<T>() ?? go.AddComponent<T>();
			Fill(c);
			return c;
		}

		static void place(Transform t, float x, float y, float w, float h)
		{
			// Position is local to the parent; Game.walk adds these x values along the chain to
			// decide what has slid off.
			t.localPosition = new Vector3(x, y, 0);
			((RectTransform)t).sizeDelta = new Vector2(w, h);
		}

		/// <summary>Sets the shared assets, and gives every empty UI field (object, component,
		/// array, of three unless sizes says otherwise) a child object of its own, filled the same way. Prefab fields are the
		/// scene's to set.</summary>
		public static void Fill(Component c)
		{
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				Type t = f.FieldType;
				// A field is filled only when it is null or an empty array. Fields named …Prefab
				// are always left for the scene methods.
				if (f.GetValue(c) != null && !(f.GetValue(c) is Array a && a.Length == 0) || f.Name.EndsWith("Prefab"))
				{
					continue;
				}
				// Checks run in order: shared assets, then a plain GameObject child named after
				// the field, then a single component, then component arrays. Fields of any other
				// type, and those typed plain MonoBehaviour, are left untouched.
				if (t == typeof(StoreSO)) f.SetValue(c, Game.Store);
				else if (t == typeof(LevelSO)) f.SetValue(c, Game.Level);
				else if (t == typeof(BackKeySO)) f.SetValue(c, Game.BackStack);
				else if (t == typeof(CommonAudioSource)) f.SetValue(c, audio);
				else if (t == typeof(GameObject)) f.SetValue(c, Make<RectTransform>(f.Name, c.transform, 0, 0, Width, 100).gameObject);
				else if (typeof(Component).IsAssignableFrom(t) && t != typeof(MonoBehaviour)) f.SetValue(c, make(t, f.Name, c.transform));
				else if (t.IsArray && typeof(Component).IsAssignableFrom(t.GetElementType()))
				{
					// Elements are named field plus index, for example Hero0 to Hero5 for the six
					// heroes.
					Array array = Array.CreateInstance(t.GetElementType(), sizes.GetValueOrDefault(f.Name, 3));
					for (int i = 0; i < array.Length; i++)
					{
						array.SetValue(make(t.GetElementType(), f.Name + i, c.transform), i);
					}
					f.SetValue(c, array);
				}
			}
		}

		static Component make(Type t, string name, Transform parent)
		{
			// The field's type is known only at run time, so the generic Make is closed over it by
			// reflection. The new object is Width by 100 at the parent's origin.
			return (Component)typeof(Scenes).GetMethod("Make").MakeGenericMethod(t).Invoke(null, new object[] { name, parent, 0f, 0f, Width, 100f });
		}
	}
}
