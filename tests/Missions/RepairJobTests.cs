using JALVIVIK.Avatar;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Missions
{
	/// <summary>Charlie's repair jobs in the garage (job.&lt;id&gt;.* keys).</summary>
	public class RepairJobTests : MissionTest
	{
		readonly DialogUi dialogs;

		public RepairJobTests()
		{
			// The part prefabs a job car (any of the job's models) is built of.
			Tests.GarageJobs.World.CarParts();

			GameObject header = new GameObject("JobHeader");
			Asset("Prefabs/UI/JobHeader", header);
			JobHeader jh = header.AddComponent<JobHeader>();
			jh.customer = Label(header, "Customer");
			jh.car = Label(header, "Car");
			jh.problem = Label(header, "Problem");
			jh.balance = Label(header, "Balance");

			Garage();
			dialogs = new DialogUi();
		}

		/// <summary>The player clicks Charlie and gives him that answer about the running job.</summary>
		void TellCharlie(string answer)
		{
			dialogs.ClickCharlie();
			dialogs.Press(answer);
		}

		static Text Label(GameObject parent, string name)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go.AddComponent<Text>();
		}

		/// <summary>What the part card's Fix button does (NotepadIteminfo.OnFix): pay and repair.</summary>
		float Fix(VComp part)
		{
			float cost = part.RepairCost;
			player.Balance -= cost;
			part.Modifier = 1f;
			gm.Event(GameEventType.UI, "ComponentChanged", part.Id.ToString());
			// An ignition's timing is set at the spark service icon.
			if (part is Ignition) ((Ignition)part).Timing = 1f;
			return cost;
		}

		/// <summary>The part the job names (job.&lt;id&gt;.fix or .replace, "Parent.Part" or a part under Root).</summary>
		VComp JobPart()
		{
			string key = player.job.Id + (I18n.Instance.ContainsKey(player.job.Id + ".fix") ? ".fix" : ".replace");
			string[] item = key.i18n().Split('.');
			return item.Length == 2 ? player.job.Car.Get(item[1], item[0]) : player.job.Car.Get(item[0], "Root");
		}

		[Fact]
		public void AFinishedJobPaysWhatIsLeftOfTheBudgetAndTheBonus()
		{
			float balance = player.Balance;
			UI("job");
			Job job = player.job;
			Assert.NotNull(job);
			Assert.Equal(job.budget, player.Balance);
			Assert.True(job.budget > 0f);

			float cost = Fix(JobPart());
			TellCharlie("It's done");
			Assert.Null(player.job);
			Assert.Equal(balance + job.budget - cost + job.bonus, player.Balance);
			Assert.Null(player.car);
		}

		[Fact]
		public void AnUnfinishedJobOrOneOnTheRaisedLiftStaysOpenAndAbandoningItRestoresTheBalance()
		{
			float balance = player.Balance;
			UI("job");
			Job job = player.job;
			TellCharlie("It's done");
			Assert.Same(job, player.job);
			Assert.Equal(job.budget, player.Balance);
			dialogs.Press("I'll keep at it");
			UI("carlift_position_up");
			Fix(JobPart());
			TellCharlie("It's done");
			Assert.Same(job, player.job);

			TellCharlie("I give up");
			Assert.Null(player.job);
			Assert.Equal(balance, player.Balance);
		}

		[Fact]
		public void AbandoningAJobCostsAMechanicPoint()
		{
			player.MechanicPoints = 5;
			Profile.Instance.Save(-1);
			float balance = player.Balance;
			UI("job");
			Fix(JobPart());
			TellCharlie("I give up");
			Assert.Equal(4, player.MechanicPoints);
			Assert.Equal(balance, player.Balance);
		}

		/// <summary>The garage's mechanic joins the fixing nodes to the road graph on each
		/// car change, also when a job ends and takes the car away.</summary>
		[Fact]
		public void WithTheMechanicInTheGarageAJobStillEndsWithItsDialogAndPoints()
		{
			player.MechanicPoints = 5;
			UI("job");
			// The mechanic comes in once the job is on: its animators draw from the same Random as the job.
			Asset("Avatar/Mechanic/MechanicMale", new RuntimeAnimatorController());
			GameObject nodes = new GameObject("Nodes");
			GameObject tools = new GameObject("Tools");
			tools.transform.SetParent(nodes.transform);
			tools.AddComponent<Node>();
			GameObject root = new GameObject("Mechanic");
			root.SetActive(false);
			MechanicAvatar npc = root.AddComponent<MechanicAvatar>();
			npc.aiType = CPAvatar.AIType.NPC;
			npc.character = new GameObject("MechanicBody");
			npc.character.AddComponent<Animator>();
			MechanicAI ai = root.AddComponent<MechanicAI>();
			ai.nodes = nodes;
			ai.edges = new GameObject("Edges");
			ai.temp = new GameObject("Temp");
			root.SetActive(true);
			EngineLoop.Step(0.02f);

			Fix(JobPart());
			TellCharlie("It's done");
			Assert.Contains("Dialog Charlie,charlie_goodjob", events);
			Assert.Equal(10, player.MechanicPoints);

			UI("job");
			TellCharlie("I give up");
			Assert.Null(player.job);
			Assert.Equal(9, player.MechanicPoints);
		}
	}
}
