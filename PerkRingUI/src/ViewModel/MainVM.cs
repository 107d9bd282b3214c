/*
 * Holds the view state: Initialize loads the game database, lists the hero classes and selects the
 * first, and each class selection builds that class's tree and an empty build on it. Every setter
 * goes through Set, which raises PropertyChanged for that property. Level follows the build only
 * when UpdateLevel is called.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using PerkRingCore;

namespace PerkRingUI.ViewModel;

internal class MainVM : INotifyPropertyChanged
{
    /// <summary>
    /// Assigned by Initialize; the class setter and LoadBuildFromFile read its RefTableDB, so
    /// neither works before Initialize.
    /// </summary>
    private GameDBLoader Loader;
    private List<HeroClass> heroClasses;
    private HeroClass selectedHeroClass;
    private HeroClassSkillTree heroClassSkillTree;
    private SkillTreeBuild skillTreeBuild;
    private int level = 1;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Every class but the shared one, NumericID 0.
    /// </summary>
    public List<HeroClass> HeroClasses
    {
        get => heroClasses;
        private set => Set(ref heroClasses, value);
    }

    /// <summary>
    /// Choosing a class builds its tree and a fresh build.
    /// </summary>
    public HeroClass SelectedHeroClass
    {
        get => selectedHeroClass;
        set
        {
            // Reselecting the current class keeps its tree and learned skills instead of starting
            // over.
            if (value == selectedHeroClass)
                return;
            Set(ref selectedHeroClass, value);
            HeroClassSkillTree = new HeroClassSkillTree(Loader.RefTableDB, value);
            SkillTreeBuild = new SkillTreeBuild(HeroClassSkillTree);
        }
    }

    public HeroClassSkillTree HeroClassSkillTree
    {
        get => heroClassSkillTree;
        private set => Set(ref heroClassSkillTree, value);
    }

    public SkillTreeBuild SkillTreeBuild
    {
        get => skillTreeBuild;
        private set => Set(ref skillTreeBuild, value);
    }

    public int Level
    {
        get => level;
        private set => Set(ref level, value);
    }

    /// <summary>
    /// Loads the game folder above the working directory; throws when it holds no data/data.pak.
    /// </summary>
    public void Initialize()
    {
        var path = App.GetPath();
        if (!App.IsDirectoryValid(path))
            throw new DirectoryNotFoundException($"Папка игры '{path}' не содержит файл data/data.pak. Запустите программу из папки внутри папки игры.");

        Loader = new GameDBLoader();
        Loader.Load(path);
        HeroClasses = Loader.RefTableDB.GetEntries<HeroClass>().Where(x => x.NumericID != 0).ToList();
        // On an empty list this is null, equal to the unset field, so the setter returns before
        // building any tree.
        SelectedHeroClass = HeroClasses.FirstOrDefault();
    }

    public void UpdateLevel()
    {
        // Falls back to 1, an empty build's level, when no build exists yet.
        Level = SkillTreeBuild?.Level ?? 1;
    }

    public void SaveBuildToFile(string path)
    {
        new SavedBuild(SkillTreeBuild).Serialize(path);
    }

    /// <summary>
    /// An unknown class or skill throws KeyNotFoundException.
    /// </summary>
    public void LoadBuildFromFile(string path)
    {
        var savedBuild = SavedBuild.Deserialize(path);
        // The class goes first so HeroClassSkillTree is the saved class's tree; when it is the
        // current class, the existing tree is reused.
        SelectedHeroClass = Loader.RefTableDB.GetEntry<HeroClass>(savedBuild.HeroClass);
        var build = new SkillTreeBuild(HeroClassSkillTree);
        // Replay fills a separate build that is published only after it finishes; if it throws,
        // SkillTreeBuild stays as the class selection left it.
        build.Replay(savedBuild);
        SkillTreeBuild = build;
    }

    /// <summary>
    /// No equality check: every call raises PropertyChanged, named by CallerMemberName after the
    /// calling property.
    /// </summary>
    private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
