/*
 * Shows the current mission in a notepad panel. On enable it fills named label texts from the
 * mission, rebuilds one row per task from a template, and sets the result badge and the cancel and
 * help buttons from task states and the saved completion record. It links itself into
 * MissionControl in Awake and clears that link on disable. While it is shown, the right mouse
 * button or the menu button asks GM to hide the window. Redraw records whether the mission has
 * ended, and OnDisable then removes the mission, so closing the panel after the end clears it.
 */
using UnityEngine;
using UnityEngine.UI;


namespace JALVIVIK.DirtyRace
{
	public class MissionInfo:MonoBehaviour
	{
		public GameObject labels;
		public GameObject template;
		public GameObject taskContainer;
		public GameObject exitButton;
		public GameObject cancelButton;
		public GameObject endButton;
		public GameObject helpButton;
		public LocalizedText resultBadge;
		public Color greenColor;
		public Color redColor;
		
		/// <summary>
		/// Set by Redraw and read by OnDisable; when true, closing the notepad also removes the
		/// mission through CloseMission.
		/// </summary>
		private bool ended;
		
		// Used to calculate text order and position
		private Vector2 nextRawPosition = Vector2.zero;
		
		/// <summary>
		/// Unity runs Awake before the first OnEnable, so MissionControl already points at this
		/// panel when Redraw runs for the first time.
		/// </summary>
		void Awake()
		{
			MissionControl.Instance.missionInfo = this;
			GM.Instance.Event(GameEventType.GAME, "CheckMissionProgress", string.Empty);
		}
		
		void OnEnable()
		{
			GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
			Redraw();
		}
		
		void OnDisable()
		{
			GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
			GM.Instance.Event(GameEventType.UI, "missioninfo_close");
			MissionControl.Instance.missionInfo = null;
			// ended keeps the value from the last Redraw, so a mission that was finished when last
			// drawn is removed as the panel closes.
			if (ended)
			{
				CloseMission();
			}
		}
		
		void Update()
		{
			// GetMouseButton(1) is true on every frame the right button is held, so the notepad
			// hides on the first such frame.
			if (Input.GetMouseButton(1))
			{
				HideNotepad();
			}
		}
		
		void Redraw()
		{
			Mission mission = MissionControl.Instance.Mission;
			// With no active mission, the old rows, labels and ended flag are left exactly as they
			// were.
			if (mission == null)
			{
				return;
			}
			
			// Destroy takes effect at the end of the frame, so old rows still exist while new ones
			// are added; row placement comes from nextRawPosition, which is reset just below, and
			// not from the child count.
			foreach(Transform child in taskContainer.transform)
			{
			    Destroy(child.gameObject);
			}
			
			nextRawPosition = Vector2.zero;
			
			mission.InfoShown = true;
			
			// Everything below, including the task rows, the badge and the buttons, runs only when
			// labels is assigned.
			if (labels != null)
			{
				Text[] texts = labels.GetComponentsInChildren<Text>();
				foreach (Text txt in texts)
				{
					// Labels are matched by GameObject name; texts with any other name are left
					// untouched.
					switch(txt.name)
					{
					case "Customer_value":
						txt.text = (string.Format("drivers.{0}.name", mission.GetClient())).i18n();
						break;
					case "Budget_value":
						txt.text = mission.GetPrize();
						break;
					case "Requesttitle_value":
						txt.text = mission.GetDescriptionTitle();
						break;
					case "Request_value":
						txt.text = mission.GetDescription();
						break;
					case "License_value":
						txt.text = mission.GetNumberplate();
						break;
					case "Limit_value":
						txt.text = mission.GetTimeLimit();
						break;
					}
				}
				
				// True only when a save entry exists for this mission and its lastResult is
				// anything other than UNFINISHED.
				bool missionEnded = (MissionControl.Instance.completedMissions.ContainsKey(mission.name) &&
					!(MissionControl.Instance.completedMissions[mission.name].lastResult == Mission.Result.UNFINISHED));
				
				// Add tasks
				bool complete = true;
				// complete starts as true, so a null or empty task list counts as complete and
				// shows the result badge.
				Mission.Task[] taskList = mission.GetTasklist();
				if (taskList != null)
				{
					foreach (Mission.Task task in taskList)
					{
						// missionEnded is passed on so that unfinished tasks of an ended mission
						// are drawn with a red x.
						AddTaskRow(task.name, task.state, missionEnded);
						if (task.state != Mission.TaskState.DONE)
						{
							complete = false;
						}
					}
				}
				ended = complete || missionEnded;
				
				// Show result badge
				resultBadge.enabled = (complete || missionEnded);
				
				// Allow cancelling
				cancelButton.SetActive((mission.IsCancellable() && !complete && !missionEnded));
				
				// Check if has helping
				helpButton.SetActive(!complete && mission.HasHelp() && !missionEnded);
				
				// Set result text and color
				if (missionEnded)
				{
					Mission.SaveData data = MissionControl.Instance.completedMissions[mission.name];
					switch (data.lastResult)
					{
					case Mission.Result.COMPLETED:
						// An exact comparison with zero; a nonzero payment clears the key and
						// builds the text from the paid template instead, so 1500 gives the
						// template with "[payment]" replaced by "1500".
						if (mission.finishMoney == 0f)
						{
							resultBadge.Key = "mission.info.success";
						}
						else
						{
							resultBadge.Key = string.Empty;
							resultBadge.text = "mission.info.paid".i18n().Replace("[payment]", mission.finishMoney.ToString());
						}
						resultBadge.color = greenColor;
						break;
					case Mission.Result.FAILED:
						resultBadge.Key = "mission.info.fail";
						resultBadge.color = redColor;
						break;
					case Mission.Result.TIMEOUT:
						resultBadge.Key = "mission.info.timeout";
						resultBadge.color = redColor;
						break;
					case Mission.Result.SKIPPED:
						resultBadge.Key = "mission.info.skip";
						resultBadge.color = redColor;
						break;
					}
					resultBadge.UpdateText();
				}
			}
		}
		
		void AddTaskRow(string title, Mission.TaskState state, bool haskey)
		{
			GameObject tmp = Instantiate(template) as GameObject;
			if (tmp != null)
			{
				tmp.transform.SetParent(taskContainer.transform, false);
				tmp.name = "task";
				
				// Move to right position
				RectTransform rt = tmp.GetComponent<RectTransform>();
				// Each row sits below the previous one, offset from the template's anchored
				// position by the running total of row heights; with 30-high rows the offsets are
				// 0, -30 and -60.
				rt.anchoredPosition = template.GetComponent<RectTransform>().anchoredPosition + nextRawPosition;
				
				// Prepare for the next one
				nextRawPosition.y -= tmp.GetComponent<RectTransform>().sizeDelta.y;
				
				Text[] texts = tmp.GetComponentsInChildren<Text>();
				foreach (Text txt in texts)
				{
					if (txt.name == "Description")
					{
						// Set title
						txt.text = title;
					}
					else if (txt.name == "Checkmark")
					{
						// Check state
						switch (state)
						{
						// An unfinished task shows a blank mark while the mission runs, and a red
						// x once the mission has ended.
						case Mission.TaskState.UNFINISHED: 
							txt.text = " ";
							if (haskey)
							{
								txt.text = "x";
								txt.color = redColor;
							}
							break;
						case Mission.TaskState.FAILED: 
							txt.text = "x";
							txt.color = redColor;
							break;
						case Mission.TaskState.DONE:
							txt.text = "x";
							txt.color = greenColor;
							break;
						}
					}
				}
				// The copy is activated only after it has been filled, so it shows even when the
				// template itself is inactive.
				tmp.SetActive(true);
			}
		}
		
		public void CancelMission()
		{
			// Cancel the mission
			// Mission control will then init a new one
			GM.Instance.Dialog("Charlie","charlie_cancel_misison",true);
			// Destroying the panel runs OnDisable, which unlinks it and, if ended was set, removes
			// the mission.
			Destroy(this.gameObject);
		}
		
		public void CloseMission()
		{
			// End mission and clear notebook
			MissionControl.Instance.RemoveMission();
		}
		
		
		void HideNotepad()
		{
			// The window is identified by this GameObject's name.
			GM.Instance.HideWindow(name);
		}

		void OnMenuButtonDown()
		{
			HideNotepad();
		}
	}
}
