/// <summary>
/// The button of a MessageDialog that was clicked, from left to right.
/// </summary>
enum ButtonChoice
{
	First,
	Second,
	Third
}
