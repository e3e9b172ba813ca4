namespace Fendarex.Public.Bus.Events.v1;

/// <summary>
/// Event state.
/// </summary>
public enum BusinessEventStatus
{
	/// <summary>
	/// Event is just new.
	/// </summary>
	New = 1,

	/// <summary>
	/// Event is closed.
	/// </summary>
	Closed = 2,

	/// <summary>
	/// Event is over.
	/// </summary>
	Over = 3,

	/// <summary>
	/// Event is confirmed by operator.
	/// </summary>
	Confirmed = 4,

	/// <summary>
	/// Event is rejected by operator.
	/// </summary>
	Rejected = 5
}
