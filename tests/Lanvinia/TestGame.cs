using Xunit;

/// The game started as examples/GameHost starts it; the tests after the first go on in it.
public static class TestGame {
	public static void Start() {
		if (GameHost.Started) return;
		GameHost.Build();
		Assert.True(GameHost.Run(3000));
	}
}
