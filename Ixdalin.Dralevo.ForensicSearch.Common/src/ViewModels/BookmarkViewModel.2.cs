using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels
{
    /// <summary>
    /// Class holding a bookmark to an event (user flagged an event to come back).
    /// </summary>
    public partial class BookmarkViewModel : ObservableObject
    {
        /// <summary>
        /// Rule of said bookmark.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(RuleString))]
        private RuleViewModel m_rule;

        /// <summary>
        /// The constructor assigns the backing field directly, so no PropertyChanged is raised for
        /// Rule or RuleString during construction.
        /// </summary>
        public BookmarkViewModel(CameraViewModel camera, DateTime time, RuleViewModel rule, uint? objectId)
        {
            Camera = camera;
            Time = time;
            m_rule = rule;
            ObjectId = objectId;
        }

        /// <summary>
        /// Camera of said bookmark.
        /// </summary>
        public CameraViewModel Camera { get; }

        /// <summary>
        /// Recording time of said bookmark.
        /// </summary>
        public DateTime Time { get; }

        /// <summary>
        /// Object id of the first object belonging to event.
        /// As bookmarked.
        /// </summary>
        public uint? ObjectId { get; }

        /// <summary>
        /// String of <see cref="Rule"/> and its type.
        /// </summary>
        public string RuleString => Rule.Name + " | " + Rule.Type;

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            // Equality includes the mutable Rule. Changing Rule after the bookmark is added to a
            // hashed collection changes its hash, so it is no longer found there. Remove it first,
            // change it, then add it again.
            return obj is BookmarkViewModel model &&
                   EqualityComparer<CameraViewModel>.Default.Equals(Camera, model.Camera) &&
                   Time == model.Time &&
                   ObjectId == model.ObjectId &&
                   EqualityComparer<RuleViewModel>.Default.Equals(Rule, model.Rule);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // The hash combines the same four members as Equals, so equal bookmarks always get
            // equal hashes. In C# the multiplication is unchecked by default, so overflow wraps
            // instead of throwing.
            int hashCode = -317500988;
            hashCode = hashCode * -1521134295 + EqualityComparer<CameraViewModel>.Default.GetHashCode(Camera);
            hashCode = hashCode * -1521134295 + Time.GetHashCode();
            // A null ObjectId hashes to 0, the same as an ObjectId of 0. Equals still tells them
            // apart.
            hashCode = hashCode * -1521134295 + ObjectId.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<RuleViewModel>.Default.GetHashCode(Rule);
            return hashCode;
        }
    }
}
