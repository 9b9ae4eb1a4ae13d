using System;
namespace EZData
{
	/// <summary>
	/// Positions are indexes into the collection the context belongs to.
	/// </summary>
	public delegate void ItemInsertDelegate(int position, Context insertedItem);
	public delegate void ItemsReorderDelegate(int oldPosition, int newPosition);
	public delegate void ItemRemoveDelegate(int position);
	public delegate void ItemsClearDelegate();
	public delegate void SelectionChangeDelegate();

	public delegate void Command();

	/// <summary>
	/// Defines the contract that an object should adhere to be
	/// a data source for the data bindings.
	/// </summary>
	public interface IContext
	{
		/// <summary>
		/// Looks up a value at a dotted path such as WinView.Star1Value and registers the binding
		/// against it.
		/// </summary>
		Property<T> FindProperty<T>(string path, IBinding binding);

		/// <summary>
		/// Enums are exposed as int properties.
		/// </summary>
		Property<int> FindEnumProperty (string path, IBinding binding);
		
		Collection FindCollection (string path, IBinding binding);
		
		System.Delegate FindCommand(string path, IBinding binding);
	}
}
