/*
 * The kinds of change an item-change event reports.
 */
namespace Raltero.Utils.Events
{
	public enum ItemChangeEventType
	{
		Added,
		Updated,
		Removed
	}
}
