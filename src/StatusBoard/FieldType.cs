/*
 * Kinds of input a status field is shown and edited with.
 */
namespace StatusBoard
{
	public enum FieldType
	{
		CheckBox,
		PullDownList,
		ComboBox,
		TextBox
	}
}
