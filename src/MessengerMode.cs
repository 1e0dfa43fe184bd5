/// <summary>
/// Two modes telling whether a listener is required or not.
/// </summary>
public enum MessengerMode {
	DONT_REQUIRE_LISTENER,
	REQUIRE_LISTENER,
}
