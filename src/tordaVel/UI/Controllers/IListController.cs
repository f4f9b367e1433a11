using System;

namespace tordaVel.UI.Controllers
{
	/// <summary>
	/// List screen that may support search, presenting and dismissing it with a completion
	/// callback.
	/// </summary>
	public interface IListController
	{
		bool IsSearchable { get; }
		void PresentSearch(Action completion);
		void DismissSearch(Action completion);
	}
}
