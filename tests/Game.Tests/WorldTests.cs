using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class WorldTests
{
	public WorldTests()
	{
		Host.Reset();
	}

	private class Owner
	{
		public List<string> Log = new List<string>();
	}

	private class LoggingState : FSMState<Owner, int>
	{
		private readonly int id;
		public LoggingState(int id) { this.id = id; }
		public override int StateID { get { return id; } }
		public override void Enter() { entity.Log.Add("enter " + id); }
		public override void Execute(float deltaTime) { entity.Log.Add("execute " + id + " " + deltaTime.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
		public override void Exit() { entity.Log.Add("exit " + id); }
	}

	[Fact]
	public void StateMachineExitsTheOldStateEntersTheNewOneAndExecutesIt()
	{
		Owner owner = new Owner();
		var fsm = new FiniteStateMachine<Owner, int>(owner);
		fsm.RegisterState(new LoggingState(1));
		fsm.RegisterState(new LoggingState(2));

		fsm.ChangeState(1);
		fsm.ChangeState(2);
		fsm.Update(0.05f);

		Assert.Equal(new[] { "enter 1", "exit 1", "enter 2", "execute 2 0.05" }, owner.Log);
		Assert.Equal(2, fsm.GetCurrentState());
		Assert.Equal(1, fsm.GetPreviousState());
	}

	[Fact]
	public void StateMachineIgnoresUnknownStatesAndRevertsToThePreviousOne()
	{
		Owner owner = new Owner();
		var fsm = new FiniteStateMachine<Owner, int>(owner);
		fsm.RegisterState(new LoggingState(1));
		fsm.RegisterState(new LoggingState(2));
		fsm.ChangeState(1);
		fsm.ChangeState(2);

		fsm.ChangeState(7);
		Assert.Equal(2, fsm.GetCurrentState());

		fsm.RevertToPreviousState();
		Assert.Equal(1, fsm.GetCurrentState());
		Assert.Equal("enter 1", owner.Log.Last());
	}

	[Fact]
	public void DamageMessageShowsTheAmountAndReturnsToThePoolOnceFaded()
	{
		GameObject target = new GameObject("target");
		DamageMessage hit = DamageMessage.Init(target.transform, 30);
		Assert.Equal("-30", hit.label.text);
		DamageMessage heal = DamageMessage.Init(target.transform, -15);
		Assert.Equal("+15", heal.label.text);

		int pooled = DamageMessage.initCount;
		Host.Advance(DamageMessage.DefaultLifeTime + 0.01f);
		Host.Step();
		Assert.True(hit.lifeTime <= 0f);
		Assert.True(hit.gameObject.activeSelf);
		Host.Advance(1f);
		Host.Step();
		Assert.False(hit.gameObject.activeSelf);

		// A faded message is handed out again instead of a new one.
		DamageMessage again = DamageMessage.Init(target.transform, 5);
		Assert.True(again == hit || again == heal);
		Assert.Equal(pooled, DamageMessage.initCount);
	}

	[Fact]
	public void PooledObjectsAreHandedOutAgainAfterTheyAreReturned()
	{
		GameObject prefab = new GameObject("spark");
		GameObject first = ObjectPoolManager.CreatePooled(prefab, Vector3.zero, Quaternion.identity);
		ObjectPoolManager.DestroyPooled(first);
		Assert.False(first.activeSelf);

		GameObject second = ObjectPoolManager.CreatePooled(prefab, new Vector3(1f, 2f, 3f), Quaternion.identity);
		Assert.Same(first, second);
		Assert.True(second.activeSelf);
		Assert.Equal(new Vector3(1f, 2f, 3f), second.transform.position);
		Assert.NotSame(second, ObjectPoolManager.CreatePooled(prefab, Vector3.zero, Quaternion.identity));
	}

	[Fact]
	public void EveryTutorialAndHintNameResolvesToAStep()
	{
		var game = typeof(TutorialsManager).Assembly;
		foreach (TutorialsManager.Tutorial tut in Enum.GetValues(typeof(TutorialsManager.Tutorial)))
		{
			if (tut == TutorialsManager.Tutorial.NONE || tut == TutorialsManager.Tutorial.LAST_ITEM)
				continue;
			string name = tut.ToString().Contains("FTUE") ? tut.ToString() : "Tutorial" + tut;
			Type type = game.GetType(name);
			Assert.True(type != null, name + " is missing");
			Assert.IsAssignableFrom<TutorialBase>(Activator.CreateInstance(type));
		}

		foreach (TutorialsManager.Hint hint in Enum.GetValues(typeof(TutorialsManager.Hint)))
		{
			if (hint == TutorialsManager.Hint.NONE || hint == TutorialsManager.Hint.LAST_ITEM)
				continue;
			Type type = game.GetType("Hint" + hint);
			Assert.True(type != null, "Hint" + hint + " is missing");
			Assert.IsAssignableFrom<HintBase>(Activator.CreateInstance(type));
		}
	}

	[Fact]
	public void FirstTimeStepsAreMainTutorialsInListOrderAndTheOldOnesComeAfter()
	{
		TutorialBase[] main =
		{
			new FTUE_SelectFaction(), new FTUE_Narrative(), new FTUE_Storages(), new FTUE_FirstAttack(),
			new FTUE_Tavern(), new FTUE_Reward(), new FTUE_End()
		};
		for (int i = 0; i < main.Length; i++)
		{
			Assert.True(main[i].GetPriority() >= 10000);
			if (i > 0)
				Assert.True(main[i - 1].GetPriority() > main[i].GetPriority());
		}

		TutorialBase[] later =
		{
			new TutorialHiringFirstBatchOfScallywags(), new TutorialFirstEvilPirateCampRaid(),
			new TutorialConstructingTavern(), new TutorialMissions(), new TutorialMadAlchemist()
		};
		Assert.All(later, t => Assert.True(t.GetPriority() < 10000));
	}
}
