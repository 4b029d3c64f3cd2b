/*
 * Wraps a domain solution as the root UI item, mirrors its projects and settings as UI
 * collections, and ties its name to a solution file on disk. Renaming is checked in the Name
 * setter, and the file is moved later in HandleNameChanged when ItemChanged reports the name
 * change. Adding projects, settings or pasted projects runs inside Controller.Do, and UI wrappers
 * come from Controller.Get.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Lanmeno.IxnoTo.API.Helpers;
using Lanmeno.IxnoTo.Resources;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.IxnoTo.API.Model
{
	public class Solution : UIItem<Domain.Solution>, IInPlaceNameEditorItem
	{
		internal Solution(Domain.Solution domainItem, UIController controller)
			: base(domainItem, controller, AppIcon.Solution)
		{
			// Each collection starts from the controller's wrappers for the existing domain items
			// and is given the domain list, with HandleUICollectionChanged as its handler.
			Projects = new UIItemObservableCollection<Project, Domain.Project>(DomainItem.Projects.Select(p => Controller.Get<Project>(p)), HandleUICollectionChanged, DomainItem.Projects);
			Settings = new UIItemObservableCollection<Setting, Domain.Setting>(DomainItem.Settings.Select(s => Controller.Get<Setting>(s)), HandleUICollectionChanged, DomainItem.Settings);
		}
		public override string Name
		{
			get => base.Name;
			set
			{
				if (Name == value) return;
				// The clash check runs only when a solution file is known and exists and
				// OverrideFileMove is off, which is the same condition HandleNameChanged uses to
				// decide whether to move the file.
				if (!string.IsNullOrEmpty(SolutionFilePath) && File.Exists(SolutionFilePath) && !OverrideFileMove)
				{
					var newSolutionFilePath = BuildFilePath(value);
					// A case-insensitive match with the current path means only the casing
					// changes, so renaming "App" to "app" is allowed even though that file exists.
					if (!SolutionFilePath.Equals(newSolutionFilePath, StringComparison.InvariantCultureIgnoreCase) && File.Exists(newSolutionFilePath))
						throw new SolutionRenameException($"A solution named \"{value}\" already exists in folder \"{Path.GetDirectoryName(newSolutionFilePath)}\".");
				}
				base.Name = value;
			}
		}

		[Browsable(false)]
		public string SolutionFilePath { get; set; }
		[Browsable(false)]
		public bool OverrideFileMove { get; set; }

		public UIItemObservableCollection<Project, Domain.Project> Projects { get; }
		public UIItemObservableCollection<Setting, Domain.Setting> Settings { get; }
		public IEnumerable<CustomType> AllCustomTypes => DomainItem.AllCustomTypes.Select(c => Controller.Get<CustomType>(c));

		/// <summary>
		/// Always reports expanded and ignores assignments, so the root node stays open.
		/// </summary>
		[Browsable(false)]
		public override bool IsExpanded
		{
			get => true;
			set { }
		}

		protected override bool CanRemove => false;
		protected override bool CanCut => false;
		protected override bool CanCopy => false;

		/// <summary>
		/// Only projects, folders and services are recorded, by id.
		/// </summary>
		public HashSet<string> GetExpandedItems()
		{
			return new HashSet<string>(this
				.GetAllChildren()
				.Where(child => IsSolutionStructureExpandableItem(child) && child.IsExpanded)
				.Select(child => child.Id));
		}

		/// <summary>
		/// Ids that match no expandable descendant are ignored, and items missing from the set are
		/// left as they are rather than collapsed.
		/// </summary>
		public void SetExpandedItems(HashSet<string> expandedIds)
		{
			foreach (var uiItem in this
				.GetAllChildren()
				.Join(expandedIds, child => child.Id, expandedId => expandedId, (child, expandedId) => new { child, expandedId })
				.Where(a => IsSolutionStructureExpandableItem(a.child))
				.Select(a => a.child))
			{
				uiItem.IsExpanded = true;
			}
		}

		public Project AddProject(bool createDefaultProcess = true)
		{
			var uniqueProjectName = NameBuilder.GetUniqueName(typeof(Domain.Project), DomainItem, false);
			var domainProject = new Domain.Project(uniqueProjectName, null);
			// The project and its default process are added in a single Controller.Do call; the
			// process name only has to be unique within the new project.
			Controller.Do(() =>
			{
				// Add project
				DomainItem.Projects.Add(domainProject);
				if (createDefaultProcess)
				{
					// Add default process
					var uniqueProcessName = NameBuilder.GetUniqueName<Domain.Process>("Function", domainProject, false, false);
					var domainProcess = new Domain.Process(uniqueProcessName, null);
					domainProject.Items.Add(domainProcess);
				}
			});
			return Controller.Get<Project>(domainProject);
		}

		public void AddSetting(string name, ITypeReference typeReference, string defaultValue, bool secret)
		{
			Controller.Do(() =>
			{
				var setting = new Domain.Setting
				{
					Name = name,
					TypeReference = typeReference,
					DefaultValue = defaultValue,
					Secret = secret
				};
				DomainItem.Settings.Add(setting);
			});
		}

		public override void Remove() { throw new Exception("A solution cannot be deleted."); }

		public override UIItem Paste(object item, bool inFront, bool copy)
		{
			if (item is Domain.Project project)
			{
				Controller.Do(() =>
				{
					// When copying, a duplicate is added; otherwise the project's current UI item
					// is removed first and the same domain object is then added here, with
					// clashing names changed afterwards.
					if (copy) project = project.Copy() as Domain.Project;
					else Controller.Get<UIItem>(project.Id).Remove();
					DomainItem.Projects.Add(project);
					NameHelpers.ChangeDuplicateNames(project, DomainItem);
				});
				return Controller.Get(project);
			}
			return base.Paste(item, inFront, copy);
		}

		protected override bool CanPaste(Type item) => item == typeof(Domain.Project);

		protected override void ItemChanged(PropertyChangedEventArgsBase args)
		{
			base.ItemChanged(args);
			if (args.PropertyName == NamePropertyDisplayName && args.IsSingleProperty)
				HandleNameChanged(args.AsSinglePropertyChangedEventArgs());
			if (args.PropertyName == nameof(Domain.Solution.Projects) && args.IsCollectionProperty)
				HandleDomainCollectionChanged(Projects, args.AsCollectionPropertyChangedEventArgs());
			if (args.PropertyName == nameof(Domain.Solution.Settings) && args.IsCollectionProperty)
				HandleDomainCollectionChanged(Settings, args.AsCollectionPropertyChangedEventArgs());
		}

		private void HandleNameChanged(SinglePropertyChangedEventArgs args)
		{
			// Runs after the name is set, so for C:\work\Old.lsoz renamed to New, BuildFilePath
			// gives C:\work\New.lsoz, the file is moved there and SolutionFilePath follows it.
			if (!string.IsNullOrEmpty(SolutionFilePath) && File.Exists(SolutionFilePath) && !OverrideFileMove)
			{
				var newSolutionFilePath = BuildFilePath(Name);
				File.Move(SolutionFilePath, newSolutionFilePath);
				SolutionFilePath = newSolutionFilePath;
			}
		}

		/// <summary>
		/// Keeps the current file's folder and swaps only the file name, so SolutionFilePath must
		/// already be set.
		/// </summary>
		private string BuildFilePath(string solutionName) => Path.Combine(Path.GetDirectoryName(SolutionFilePath), solutionName + ".lsoz");

		private static bool IsSolutionStructureExpandableItem(UIItem item) => item is Project || item is Folder || item is Service;

		public class SolutionRenameException : InvalidOperationException
		{
			internal SolutionRenameException(string message) : base(message) { }
		}
	}
}
