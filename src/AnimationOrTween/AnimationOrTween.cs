namespace AnimationOrTween
{
	/// <summary>
	/// Direction that the tween should play.
	/// </summary>

	public enum Direction
	{
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}

	/// <summary>
	/// What to do when the tweener reaches the end (and the game object gets disabled).
	/// </summary>

	public enum DisableCondition
	{
		DoNotDisable = 0,
		DisableAfterForward = 1,
		/// <summary>
		/// The numbers mirror Direction: forward is 1 and reverse is -1.
		/// </summary>
		DisableAfterReverse = -1,
	}

	/// <summary>
	/// What to do when the tweener gets enabled.
	/// </summary>

	public enum EnableCondition
	{
		DoNothing = 0,
		EnableThenPlay = 1,
		IgnoreDisabledState = 2,
	}
}
