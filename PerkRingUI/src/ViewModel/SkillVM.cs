using System.ComponentModel;
using System.Windows.Media;
using PerkRingCore;
using PerkRingUI.View;

namespace PerkRingUI.ViewModel;

/// <summary>
/// One icon of the ring: a skill at one mastery, or a perk at Basic.
/// </summary>
internal class SkillVM : INotifyPropertyChanged
{
    private readonly PerkRingControl Control;
    private SkillImageState imageState;

    public SkillVM(Skill skill, PerkRingControl control, Mastery mastery)
    {
        Skill = skill;
        Control = control;
        Mastery = mastery;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public Skill Skill { get; }
    public Mastery Mastery { get; }

    public ImageSource Icon => App.CurrentApp.ImageCache.ConvertToBitmapImage(Skill.Texture[(int)Mastery]);

    public SkillImageState ImageState
    {
        get => imageState;
        set
        {
            imageState = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ImageState)));
        }
    }

    /// <summary>
    /// Learned when the control's build holds the skill at this mastery or above.
    /// </summary>
    public void Update(bool isReset)
    {
        ImageState = isReset ? SkillImageState.Normal
            : Control.SkillTreeBuild?.GetSkillMastery(Skill) >= Mastery ? SkillImageState.Learned
            : SkillImageState.NotLearned;
    }
}
