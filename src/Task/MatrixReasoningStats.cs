/*
 * Builds the instruction and result pages of the matrix reasoning task inside one panel, then
 * hands control back to the engine when the player presses the continue button. Each display call
 * starts by destroying the generated children of a shared text container, then creates fresh Text,
 * Image and layout objects for the requested page, sets the title and button label, and shows the
 * panel. The button listener is wired once in Awake and always runs Play, which hides the panel
 * and calls the engine's Play, so the engine decides which page or stage comes next.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Cognitive.MatrixReasoning
{
	/// <summary>
	/// Panel component that rebuilds its content on every call; it keeps no page state of its own
	/// beyond the serialized references.
	/// </summary>
	public class MatrixReasoningStats : MonoBehaviour
	{
		[Header ("Engine References")]
		[SerializeField] private MatrixReasoningEngine engine;

		[Header ("UI Elements")]
		[SerializeField] private Text statsTitleField;
		/// <summary>
		/// Container whose children are the generated page content; every display method empties it
		/// before adding new objects, so nothing placed here by hand survives a display call.
		/// </summary>
		[SerializeField] private GameObject statsTextArea;
		/// <summary>
		/// Font assigned to every Text created at runtime, because new Text components start
		/// without this font.
		/// </summary>
		[SerializeField] private Font textFont;

		[Header ("Buttons")]
		[SerializeField] private Button continueButton;

		/// <summary>
		/// Rich-text markup for the two-colored bold title, shown only on the first tutorial page;
		/// the same markup is repeated inline in the finish messages.
		/// </summary>
		const string taskTitle = "<b><color=#ffb511>UC</color><color=#1295d8>MRT</color></b>";

		void Awake ()
		{
			// Registered once, so each press of the continue button runs Play regardless of which
			// page is showing.
			continueButton.onClick.AddListener (Play);
		}

		/// <summary>
		/// Shows the page for the given stage; remedial only changes the first sentence of the
		/// Practice page and is ignored by every other stage.
		/// </summary>
		public void DisplayInstructions (MatrixReasoningEngine.Stage stage, bool remedial)
		{
			// Destroy is deferred to the end of the frame, so the old children are still present
			// while the new ones are added below; they disappear before the next frame is drawn.
			foreach (Transform child in statsTextArea.transform)
			{
				Destroy (child.gameObject);
			}

			// The title outline is optional; when present it is switched on for Tutorial_1 and off
			// for every other stage, so it does not carry over from the styled title.
			Outline titleOutline = statsTitleField.GetComponent<Outline>();
			if (titleOutline != null)
			{
				titleOutline.enabled = (stage == MatrixReasoningEngine.Stage.Tutorial_1);
			}

			switch (stage)
			{
				// Title page: the styled task name plus a single line stating the time limit, with
				// the button reading Begin.
				case MatrixReasoningEngine.Stage.Tutorial_1:
					statsTitleField.text = taskTitle;

					// Each text block is its own GameObject with a Text component, parented under
					// the container after it is fully configured.
					GameObject tutorial1_textArea = new GameObject("TextArea");
					Text tutorial1_textField = tutorial1_textArea.AddComponent<Text>();
					tutorial1_textField.text = "\nTime: 10 Minutes";
					tutorial1_textField.font = textFont;
					tutorial1_textField.alignment = TextAnchor.MiddleCenter;
					tutorial1_textField.fontSize = 60;
					tutorial1_textArea.transform.SetParent(statsTextArea.transform);

					continueButton.GetComponentInChildren<Text>().text = "Begin";
					break;

				// General introduction split into three centered blocks, one per sentence, ending
				// with a prompt to tap Next.
				case MatrixReasoningEngine.Stage.Tutorial_2:
					statsTitleField.text = "Instructions";

					// Blocks are collected in an array and parented in index order at the end,
					// which fixes their order as siblings and so their order on screen.
					GameObject[] tutorial2_textAreas = new GameObject[3];
					tutorial2_textAreas[0] = new GameObject("TextArea0");
					Text tutorial2_textField0 = tutorial2_textAreas[0].AddComponent<Text>();
					tutorial2_textField0.text = "\nThe following task consists of several sets of problems.\n";
					tutorial2_textField0.font = textFont;
					tutorial2_textField0.alignment = TextAnchor.MiddleCenter;
					tutorial2_textField0.fontSize = 60;

					tutorial2_textAreas[1] = new GameObject("TextArea1");
					Text tutorial2_textField1 = tutorial2_textAreas[1].AddComponent<Text>();
					tutorial2_textField1.text = "You will solve a few practice problems before starting the test.\n";
					tutorial2_textField1.font = textFont;
					tutorial2_textField1.alignment = TextAnchor.MiddleCenter;
					tutorial2_textField1.fontSize = 60;

					tutorial2_textAreas[2] = new GameObject("TextArea2");
					Text tutorial2_textField2 = tutorial2_textAreas[2].AddComponent<Text>();
					tutorial2_textField2.text = "Tap <b><i>Next</i></b> to see 2 examples.";
					tutorial2_textField2.font = textFont;
					tutorial2_textField2.alignment = TextAnchor.MiddleCenter;
					tutorial2_textField2.fontSize = 60;

					tutorial2_textAreas[0].transform.SetParent(statsTextArea.transform);
					tutorial2_textAreas[1].transform.SetParent(statsTextArea.transform);
					tutorial2_textAreas[2].transform.SetParent(statsTextArea.transform);

					continueButton.GetComponentInChildren<Text>().text = "Next";
					break;

				// First page of example 1: a bold heading, an explanatory paragraph, then a row
				// holding the example sprite beside a description of the answer choices.
				case MatrixReasoningEngine.Stage.Tutorial_3:
					statsTitleField.text = "Instructions";

					GameObject[] tutorial3_textAreas = new GameObject[3];
					tutorial3_textAreas[0] = new GameObject("TextArea0");
					Text tutorial3_textField0 = tutorial3_textAreas[0].AddComponent<Text>();
					tutorial3_textField0.text = "Example 1";
					tutorial3_textField0.font = textFont;
					tutorial3_textField0.alignment = TextAnchor.MiddleLeft;
					tutorial3_textField0.fontSize = 70;
					tutorial3_textField0.fontStyle = FontStyle.Bold;

					tutorial3_textAreas[1] = new GameObject("TextArea1");
					Text tutorial3_textField1 = tutorial3_textAreas[1].AddComponent<Text>();
					tutorial3_textField1.text = "Each problem consists of 9 boxes on the left.\nOne box is empty.\nLook across the rows and columns to find a pattern.";
					tutorial3_textField1.font = textFont;
					tutorial3_textField1.alignment = TextAnchor.MiddleLeft;
					tutorial3_textField1.fontSize = 60;

					// Row container that lays out the example image and its caption side by side,
					// 40 units apart, with heights controlled and stretched to the row but widths
					// not forced to expand.
					tutorial3_textAreas[2] = new GameObject("ImageArea");
					HorizontalLayoutGroup horizontalLayoutGroup = tutorial3_textAreas[2].AddComponent<HorizontalLayoutGroup>();
					horizontalLayoutGroup.childControlHeight = true;
					horizontalLayoutGroup.childControlWidth = true;
					horizontalLayoutGroup.childForceExpandHeight = true;
					horizontalLayoutGroup.childForceExpandWidth = false;
					horizontalLayoutGroup.spacing = 40;
					horizontalLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
					// The row reports a preferred height of zero, leaving its final height to the
					// layout of the parent container.
					tutorial3_textAreas[2].AddComponent<LayoutElement>().preferredHeight = 0;

					// The sprite comes from the engine keyed by the current stage, so Tutorial_3
					// through Tutorial_6 can each show a different picture through the same code.
					GameObject imageSlot = new GameObject("ExampleImage");
					Image image = imageSlot.AddComponent<Image>();
					image.sprite = engine.GetExampleImage (stage);
					image.type = Image.Type.Simple;
					// preserveAspect keeps the example picture undistorted while the layout group
					// resizes the image slot.
					image.preserveAspect = true;
					imageSlot.transform.SetParent (tutorial3_textAreas[2].transform);

					// Caption placed to the right of the image; the explicit line breaks keep it
					// in a narrow column beside the picture.
					GameObject imageText = new GameObject("ExampleImageText");
					Text imageTextField = imageText.AddComponent<Text> ();
					imageTextField.text = "\nThere are 8 possible\nanswers on the right.\n\nYou will be asked to\nselect the one that\nlogically completes the\npattern on the left.";
					imageTextField.font = textFont;
					imageTextField.alignment = TextAnchor.UpperLeft;
					imageTextField.fontSize = 60;
					imageText.transform.SetParent (tutorial3_textAreas[2].transform);

					// Heading, paragraph and image row are parented in this order, giving the
					// vertical order of the page.
					tutorial3_textAreas[0].transform.SetParent(statsTextArea.transform);
					tutorial3_textAreas[1].transform.SetParent(statsTextArea.transform);
					tutorial3_textAreas[2].transform.SetParent(statsTextArea.transform);

					continueButton.GetComponentInChildren<Text>().text = "Next";
					break;

				// Second page of example 1: same layout as Tutorial_3, with a caption explaining
				// the green box that marks the correct answer.
				case MatrixReasoningEngine.Stage.Tutorial_4:
					statsTitleField.text = "Instructions";

					GameObject[] tutorial4_textAreas = new GameObject[3];
					tutorial4_textAreas[0] = new GameObject("TextArea0");
					Text tutorial4_textField0 = tutorial4_textAreas[0].AddComponent<Text>();
					tutorial4_textField0.text = "Example 1";
					tutorial4_textField0.font = textFont;
					tutorial4_textField0.alignment = TextAnchor.MiddleLeft;
					tutorial4_textField0.fontSize = 70;
					tutorial4_textField0.fontStyle = FontStyle.Bold;

					tutorial4_textAreas[1] = new GameObject("TextArea1");
					Text tutorial4_textField1 = tutorial4_textAreas[1].AddComponent<Text>();
					// Blank two-line block that occupies the slot where Tutorial_3 shows its
					// paragraph, so the image row sits at the same height on both pages.
					tutorial4_textField1.text = "\n\n";
					tutorial4_textField1.font = textFont;
					tutorial4_textField1.alignment = TextAnchor.MiddleLeft;
					tutorial4_textField1.fontSize = 60;

					tutorial4_textAreas[2] = new GameObject("ImageArea");
					HorizontalLayoutGroup horizontalLayoutGroup2 = tutorial4_textAreas[2].AddComponent<HorizontalLayoutGroup>();
					horizontalLayoutGroup2.childControlHeight = true;
					horizontalLayoutGroup2.childControlWidth = true;
					horizontalLayoutGroup2.childForceExpandHeight = true;
					horizontalLayoutGroup2.childForceExpandWidth = false;
					horizontalLayoutGroup2.spacing = 40;
					horizontalLayoutGroup2.childAlignment = TextAnchor.MiddleCenter;
					tutorial4_textAreas[2].AddComponent<LayoutElement>().preferredHeight = 0;

					GameObject imageSlot2 = new GameObject("ExampleImage");
					Image image2 = imageSlot2.AddComponent<Image>();
					image2.sprite = engine.GetExampleImage (stage);
					image2.type = Image.Type.Simple;
					image2.preserveAspect = true;
					imageSlot2.transform.SetParent (tutorial4_textAreas[2].transform);

					GameObject imageText2 = new GameObject("ExampleImageText");
					Text imageTextField2 = imageText2.AddComponent<Text> ();
					imageTextField2.text = "\nThe correct answer is\nindicated by a green\nbox.\n\nThis object matches the\nrow and column pattern\nin shape, color, and size.";
					imageTextField2.font = textFont;
					imageTextField2.alignment = TextAnchor.UpperLeft;
					imageTextField2.fontSize = 60;
					imageText2.transform.SetParent (tutorial4_textAreas[2].transform);

					tutorial4_textAreas[0].transform.SetParent(statsTextArea.transform);
					tutorial4_textAreas[1].transform.SetParent(statsTextArea.transform);
					tutorial4_textAreas[2].transform.SetParent(statsTextArea.transform);

					continueButton.GetComponentInChildren<Text>().text = "Next";
					break;

				// First page of example 2: identical structure and text to Tutorial_3 apart from
				// the heading; the image differs because the engine returns a sprite per stage.
				case MatrixReasoningEngine.Stage.Tutorial_5:
					statsTitleField.text = "Instructions";

					GameObject[] tutorial5_textAreas = new GameObject[3];
					tutorial5_textAreas[0] = new GameObject("TextArea0");
					Text tutorial5_textField0 = tutorial5_textAreas[0].AddComponent<Text>();
					tutorial5_textField0.text = "Example 2";
					tutorial5_textField0.font = textFont;
					tutorial5_textField0.alignment = TextAnchor.MiddleLeft;
					tutorial5_textField0.fontSize = 70;
					tutorial5_textField0.fontStyle = FontStyle.Bold;

					tutorial5_textAreas[1] = new GameObject("TextArea1");
					Text tutorial5_textField1 = tutorial5_textAreas[1].AddComponent<Text>();
					tutorial5_textField1.text = "Each problem consists of 9 boxes on the left.\nOne box is empty.\nLook across the rows and columns to find a pattern.";
					tutorial5_textField1.font = textFont;
					tutorial5_textField1.alignment = TextAnchor.MiddleLeft;
					tutorial5_textField1.fontSize = 60;

					tutorial5_textAreas[2] = new GameObject("ImageArea");
					HorizontalLayoutGroup horizontalLayoutGroup3 = tutorial5_textAreas[2].AddComponent<HorizontalLayoutGroup>();
					horizontalLayoutGroup3.childControlHeight = true;
					horizontalLayoutGroup3.childControlWidth = true;
					horizontalLayoutGroup3.childForceExpandHeight = true;
					horizontalLayoutGroup3.childForceExpandWidth = false;
					horizontalLayoutGroup3.spacing = 40;
					horizontalLayoutGroup3.childAlignment = TextAnchor.MiddleCenter;
					tutorial5_textAreas[2].AddComponent<LayoutElement>().preferredHeight = 0;

					GameObject imageSlot3 = new GameObject("ExampleImage");
					Image image3 = imageSlot3.AddComponent<Image>();
					image3.sprite = engine.GetExampleImage (stage);
					image3.type = Image.Type.Simple;
					image3.preserveAspect = true;
					imageSlot3.transform.SetParent (tutorial5_textAreas[2].transform);

					GameObject imageText3 = new GameObject("ExampleImageText");
					Text imageTextField3 = imageText3.AddComponent<Text> ();
					imageTextField3.text = "\nThere are 8 possible\nanswers on the right.\n\nYou will be asked to\nselect the one that\nlogically completes the\npattern on the left.";
					imageTextField3.font = textFont;
					imageTextField3.alignment = TextAnchor.UpperLeft;
					imageTextField3.fontSize = 60;
					imageText3.transform.SetParent (tutorial5_textAreas[2].transform);

					tutorial5_textAreas[0].transform.SetParent(statsTextArea.transform);
					tutorial5_textAreas[1].transform.SetParent(statsTextArea.transform);
					tutorial5_textAreas[2].transform.SetParent(statsTextArea.transform);

					continueButton.GetComponentInChildren<Text>().text = "Next";
					break;

				// Second page of example 2: mirrors Tutorial_4, including the blank spacer block,
				// with the heading changed to Example 2.
				case MatrixReasoningEngine.Stage.Tutorial_6:
					statsTitleField.text = "Instructions";

					GameObject[] tutorial6_textAreas = new GameObject[3];
					tutorial6_textAreas[0] = new GameObject("TextArea0");
					Text tutorial6_textField0 = tutorial6_textAreas[0].AddComponent<Text>();
					tutorial6_textField0.text = "Example 2";
					tutorial6_textField0.font = textFont;
					tutorial6_textField0.alignment = TextAnchor.MiddleLeft;
					tutorial6_textField0.fontSize = 70;
					tutorial6_textField0.fontStyle = FontStyle.Bold;

					tutorial6_textAreas[1] = new GameObject("TextArea1");
					Text tutorial6_textField1 = tutorial6_textAreas[1].AddComponent<Text>();
					tutorial6_textField1.text = "\n\n";
					tutorial6_textField1.font = textFont;
					tutorial6_textField1.alignment = TextAnchor.MiddleLeft;
					tutorial6_textField1.fontSize = 60;

					tutorial6_textAreas[2] = new GameObject("ImageArea");
					HorizontalLayoutGroup horizontalLayoutGroup4 = tutorial6_textAreas[2].AddComponent<HorizontalLayoutGroup>();
					horizontalLayoutGroup4.childControlHeight = true;
					horizontalLayoutGroup4.childControlWidth = true;
					horizontalLayoutGroup4.childForceExpandHeight = true;
					horizontalLayoutGroup4.childForceExpandWidth = false;
					horizontalLayoutGroup4.spacing = 40;
					horizontalLayoutGroup4.childAlignment = TextAnchor.MiddleCenter;
					tutorial6_textAreas[2].AddComponent<LayoutElement>().preferredHeight = 0;

					GameObject imageSlot4 = new GameObject("ExampleImage");
					Image image4 = imageSlot4.AddComponent<Image>();
					image4.sprite = engine.GetExampleImage (stage);
					image4.type = Image.Type.Simple;
					image4.preserveAspect = true;
					imageSlot4.transform.SetParent (tutorial6_textAreas[2].transform);

					GameObject imageText4 = new GameObject("ExampleImageText");
					Text imageTextField4 = imageText4.AddComponent<Text> ();
					imageTextField4.text = "\nThe correct answer is\nindicated by a green\nbox.\n\nThis object matches the\nrow and column pattern\nin shape, color, and size.";
					imageTextField4.font = textFont;
					imageTextField4.alignment = TextAnchor.UpperLeft;
					imageTextField4.fontSize = 60;
					imageText4.transform.SetParent (tutorial6_textAreas[2].transform);

					tutorial6_textAreas[0].transform.SetParent(statsTextArea.transform);
					tutorial6_textAreas[1].transform.SetParent(statsTextArea.transform);
					tutorial6_textAreas[2].transform.SetParent(statsTextArea.transform);

					continueButton.GetComponentInChildren<Text>().text = "Next";
					break;

				// Practice briefing of four centered blocks; only the first block depends on
				// remedial, and the button reads Begin Practice.
				case MatrixReasoningEngine.Stage.Practice:
					statsTitleField.text = "Instructions";

					// Slot 0 is always filled by one of the two branches below, so all four
					// entries are non-null when they are parented.
					GameObject[] practice_textAreas = new GameObject[4];
					// First run of practice gets the neutral introduction; a remedial run instead
					// tells the player there were errors and to try again.
					if (!remedial)
					{
						practice_textAreas[0] = new GameObject("TextArea0");
						Text practice_textField0 = practice_textAreas[0].AddComponent<Text>();
						practice_textField0.text = "\nYou will now do the practice portion of the task.\n";
						practice_textField0.font = textFont;
						practice_textField0.alignment = TextAnchor.MiddleCenter;
						practice_textField0.fontSize = 60;
					}
					else
					{
						practice_textAreas[0] = new GameObject("TextArea0");
						Text practice_textField0 = practice_textAreas[0].AddComponent<Text>();
						practice_textField0.text = "Looks like there were a few errors.  Go ahead and try again.\n";
						practice_textField0.font = textFont;
						practice_textField0.alignment = TextAnchor.MiddleCenter;
						practice_textField0.fontSize = 60;
					}

					practice_textAreas[1] = new GameObject("TextArea1");
					Text practice_textField1 = practice_textAreas[1].AddComponent<Text>();
					practice_textField1.text = "Select the appropriate answer and tap next to go to the next problem.\n";
					practice_textField1.font = textFont;
					practice_textField1.alignment = TextAnchor.MiddleCenter;
					practice_textField1.fontSize = 60;

					practice_textAreas[2] = new GameObject("TextArea2");
					Text practice_textField2 = practice_textAreas[2].AddComponent<Text>();
					practice_textField2.text = "During practice, you will receive feedback indicating if your answer is correct.\n";
					practice_textField2.font = textFont;
					practice_textField2.alignment = TextAnchor.MiddleCenter;
					practice_textField2.fontSize = 60;

					practice_textAreas[3] = new GameObject("TextArea3");
					Text practice_textField3 = practice_textAreas[3].AddComponent<Text>();
					practice_textField3.text = "Press <b><i>Submit</i></b> at the end of the practice set.";
					practice_textField3.font = textFont;
					practice_textField3.alignment = TextAnchor.MiddleCenter;
					practice_textField3.fontSize = 60;

					practice_textAreas[0].transform.SetParent(statsTextArea.transform);
					practice_textAreas[1].transform.SetParent(statsTextArea.transform);
					practice_textAreas[2].transform.SetParent(statsTextArea.transform);
					practice_textAreas[3].transform.SetParent(statsTextArea.transform);

					continueButton.GetComponentInChildren<Text>().text = "Begin Practice";
					break;

				// Briefing for the scored test in six centered blocks stating the limits and
				// rules, with the button reading Begin Test.
				case MatrixReasoningEngine.Stage.Assessment:
					statsTitleField.text = "Instructions";

					GameObject[] conclusion_textAreas = new GameObject[6];
					conclusion_textAreas[0] = new GameObject("TextArea0");
					Text conclusion_textField0 = conclusion_textAreas[0].AddComponent<Text>();
					conclusion_textField0.text = "\nYou will now do the real test.\n";
					conclusion_textField0.font = textFont;
					conclusion_textField0.alignment = TextAnchor.MiddleCenter;
					conclusion_textField0.fontSize = 60;

					conclusion_textAreas[1] = new GameObject("TextArea1");
					Text conclusion_textField1 = conclusion_textAreas[1].AddComponent<Text>();
					// The time limit and problem count here are fixed text and are not read from
					// the engine.
					conclusion_textField1.text = "You have 10 minutes to solve 23 problems.\n";
					conclusion_textField1.font = textFont;
					conclusion_textField1.alignment = TextAnchor.MiddleCenter;
					conclusion_textField1.fontSize = 60;

					conclusion_textAreas[2] = new GameObject("TextArea2");
					Text conclusion_textField2 = conclusion_textAreas[2].AddComponent<Text>();
					conclusion_textField2.text = "Your remaining time will be shown in the top-left corner.\n";
					conclusion_textField2.font = textFont;
					conclusion_textField2.alignment = TextAnchor.MiddleCenter;
					conclusion_textField2.fontSize = 60;

					conclusion_textAreas[3] = new GameObject("TextArea3");
					Text conclusion_textField3 = conclusion_textAreas[3].AddComponent<Text>();
					conclusion_textField3.text = "Solve the problems in the presented order.\n";
					conclusion_textField3.font = textFont;
					conclusion_textField3.alignment = TextAnchor.MiddleCenter;
					conclusion_textField3.fontSize = 60;

					conclusion_textAreas[4] = new GameObject("TextArea4");
					Text conclusion_textField4 = conclusion_textAreas[4].AddComponent<Text>();
					conclusion_textField4.text = "You may skip and revisit the problems, if time permits.\n";
					conclusion_textField4.font = textFont;
					conclusion_textField4.alignment = TextAnchor.MiddleCenter;
					conclusion_textField4.fontSize = 60;

					conclusion_textAreas[5] = new GameObject("TextArea5");
					Text conclusion_textField5 = conclusion_textAreas[5].AddComponent<Text>();
					conclusion_textField5.text = "When you are done, press <b><i>Submit</i></b>.";
					conclusion_textField5.font = textFont;
					conclusion_textField5.alignment = TextAnchor.MiddleCenter;
					conclusion_textField5.fontSize = 60;

					conclusion_textAreas[0].transform.SetParent(statsTextArea.transform);
					conclusion_textAreas[1].transform.SetParent(statsTextArea.transform);
					conclusion_textAreas[2].transform.SetParent(statsTextArea.transform);
					conclusion_textAreas[3].transform.SetParent(statsTextArea.transform);
					conclusion_textAreas[4].transform.SetParent(statsTextArea.transform);
					conclusion_textAreas[5].transform.SetParent(statsTextArea.transform);

					continueButton.GetComponentInChildren<Text>().text = "Begin Test";
					break;

				// Any other stage only logs an error; the container has already been emptied, so
				// the panel then shows no body while keeping the previous title and button label.
				default:
					Debug.LogError("TaskState unsupported: " + stage);
					break;
			}

			// The panel and the button are shown after content is built, so every stage, including
			// the unsupported one, ends with a visible page.
			gameObject.SetActive (true);
			continueButton.gameObject.SetActive (true);
		}

		/// <summary>
		/// Shows the finish message with the three counts; the values are printed as given, with no
		/// totals or percentages computed.
		/// </summary>
		public void DisplayStats (int hits, int misses, int noResponses)
		{
			foreach (Transform child in statsTextArea.transform)
			{
				Destroy (child.gameObject);
			}

			// Both finish pages share this title, so the title alone cannot tell the two apart.
			statsTitleField.text = "Congratulations!";

			GameObject textArea = new GameObject("TextArea");
			Text textField = textArea.AddComponent<Text>();
			textField.font = textFont;
			textField.alignment = TextAnchor.MiddleCenter;
			textField.fontSize = 60;
			// For example, hits 20, misses 2 and noResponses 1 give lines reading Hits: 20,
			// Misses: 2 and No Response: 1 beneath the finish sentence.
			textField.text = "\nYou are finished with the <b><color=#ffb511>UC</color><color=#1295d8>MRT</color></b>.\n" + string.Format ("\nHits: {0}\n\n", hits)
							+ string.Format ("Misses: {0}\n", misses)
							+ string.Format ("No Response: {0}", noResponses);
			textArea.transform.SetParent(statsTextArea.transform);

			// The button label is set after activation; pressing Continue still runs Play, so the
			// engine decides what follows the results.
			gameObject.SetActive (true);
			continueButton.gameObject.SetActive (true);
			continueButton.GetComponentInChildren<Text>().text = "Continue";
		}

		/// <summary>
		/// Finish page without any counts, otherwise built the same way as DisplayStats.
		/// </summary>
		public void DisplayEnd ()
		{
			foreach (Transform child in statsTextArea.transform)
			{
				Destroy (child.gameObject);
			}

			statsTitleField.text = "Congratulations!";

			GameObject textArea = new GameObject("TextArea");
			Text textField = textArea.AddComponent<Text>();
			textField.font = textFont;
			textField.alignment = TextAnchor.MiddleCenter;
			textField.fontSize = 60;
			textField.text = "\nYou are finished with the <b><color=#ffb511>UC</color><color=#1295d8>MRT</color></b>.";
			textArea.transform.SetParent(statsTextArea.transform);

			gameObject.SetActive (true);
			continueButton.gameObject.SetActive (true);
			continueButton.GetComponentInChildren<Text>().text = "Continue";
		}

		/// <summary>
		/// Only handler of the continue button: it hides this panel before starting the engine, so
		/// the next display call must show it again.
		/// </summary>
		void Play ()
		{
			gameObject.SetActive (false);
			// Control passes to the engine, which is expected to call back into one of the display
			// methods when another page is needed.
			engine.Play ();
		}
	}
}
