/*
 * Gives UI items a typed view of the domain object they wrap, and passes construction through to
 * the non-generic base.
 */
using Lanmeno.IxnoTo.Resources;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.IxnoTo.API.Model
{
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "CA1716:Identifiers should not match keywords", Justification = "DomainItem property's name.")]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Control", "CA2214:Do not call overridable methods in constructors", Justification = "Designer-only code that has been tested.")]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Maintainability", "CA1506:Avoid excessive class coupling", Justification = "This type by definition has a lot of coupling.")]
	public abstract class UIItem<T> : UIItem where T : DomainItem
	{
		protected UIItem(T domainItem, UIController controller) : base(domainItem, controller) { }
		protected UIItem(T domainItem, UIController controller, AppIcon icon) : base(domainItem, controller, icon) { }

		/// <summary>
		/// The getter casts the base field with as, so it returns null if that field holds another
		/// domain type; only this class can assign it.
		/// </summary>
		protected internal T DomainItem { get => domainItem as T; private set => domainItem = value; }
	}
}
