/*
 * Display states of a ring icon; SkillVM.Update chooses the first three.
 */
namespace PerkRingUI.ViewModel;

public enum SkillImageState
{
    Normal,
    NotLearned,
    Learned,
    HighlightPrerequisites,
    HighlightDependants
}
