using System;
using Xunit;

public class FiniteStateTests
{
	private class NamelessState : FSMState<object, int> { }

	[Fact]
	public void StateWithoutIdIsRefused()
	{
		Assert.Throws<ArgumentException>(() => new NamelessState().StateID);
	}
}
