using WelbeBex.Xplat.UI;

namespace tordaVel.UI.Controllers
{
	/// <summary>
	/// Controller of a reorderable list view; RowMoved receives the source and destination RowPath
	/// of a moved row.
	/// </summary>
	public interface ISortableListController
	{
		IListView ListView { get; }
		void RowMoved(RowPath fromPath, RowPath toPath);
	}
}
