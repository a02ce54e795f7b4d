/*
 * Records a camera, a time, an optional object id and an observable Rule. Changing Rule also
 * raises a change for RuleString, whose text is built from it.
 */
namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

using CommunityToolkit.Mvvm.ComponentModel;

public partial class BookmarkViewModel : ObservableObject
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(RuleString))]
    private RuleViewModel rule;

    public BookmarkViewModel(CameraViewModel camera, DateTime time, RuleViewModel rule, uint? objectId)
    {
        Camera = camera;
        Time = time;
        this.rule = rule;
        ObjectId = objectId;
    }

    public CameraViewModel Camera { get; }
    public DateTime Time { get; }
    public uint? ObjectId { get; }
    /// <summary>
    /// Joins the rule name and type with " | ", so a rule named "Door" gives "Door | " followed by
    /// its type.
    /// </summary>
    public string RuleString => Rule.Name + " | " + Rule.Type;

    /// <summary>
    /// Equality and hashing include Rule, which can change, so a bookmark stored in a hash set or
    /// dictionary key is no longer found after its Rule is replaced.
    /// </summary>
    public override bool Equals(object? obj)
    {
        return obj is BookmarkViewModel model &&
               EqualityComparer<CameraViewModel>.Default.Equals(Camera, model.Camera) &&
               Time == model.Time &&
               ObjectId == model.ObjectId &&
               EqualityComparer<RuleViewModel>.Default.Equals(Rule, model.Rule);
    }

    public override int GetHashCode()
    {
        int hashCode = -317500988;
        hashCode = hashCode * -1521134295 + EqualityComparer<CameraViewModel>.Default.GetHashCode(Camera);
        hashCode = hashCode * -1521134295 + Time.GetHashCode();
        hashCode = hashCode * -1521134295 + ObjectId.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<RuleViewModel>.Default.GetHashCode(Rule);
        return hashCode;
    }
}
