/*
 * Draws a hero class's skill tree as a circular chart on a canvas of CanvasSize units and turns
 * clicks on its icons into changes to the bound build. Setting ClassSkillTree rebuilds everything.
 * Each non-racial branch gets an equal slice of the turn, with shaded bands, mastery icons on the
 * outer ring and perks on inner rings by tier. The racial skill's masteries go to a side panel and
 * its perks to a small inner circle. Each icon is backed by a SkillVM held in one set, which
 * UpdateStates, HighlightRequirements and clicks walk over.
 */
using DynamicData;
using PerkRingCore;
using PerkRingUI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PerkRingUI.View
{
    /// <summary>
    /// Interaction logic for PerkRingControl.xaml
    /// </summary>
    internal partial class PerkRingControl : UserControl
    {
        /// <summary>
        /// Width and height of the drawing area in canvas units; a polar radius of 1 maps to half
        /// of it, 250 units, from the centre.
        /// </summary>
        public const double CanvasSize = 500;
        /// <summary>
        /// Side of each skill icon; Put centres an icon by subtracting half this size, 9 units.
        /// </summary>
        private const double ImageSize = 18;

        #region distance constant

        /// <summary>
        /// Radial gap between the skill ring and the first two perk rings, which puts Perk1 at 0.80
        /// and Perk2 at 0.65 as fractions of the half canvas.
        /// </summary>
        private const double DistanceCoef_Diff = 0.15;
        private const double DistanceCoef_Skill = 0.95;
        private const double DistanceCoef_Perk1 = (DistanceCoef_Skill - DistanceCoef_Diff);
        private const double DistanceCoef_Perk2 = (DistanceCoef_Perk1 - DistanceCoef_Diff);
        private const double DistanceCoef_Perk3 = 0.5;
        /// <summary>
        /// Racial perks sit on this small inner circle, and the unique racial perk sits at the
        /// centre (0).
        /// </summary>
        private const double DistanceCoef_PerkRacial = 0.2;
        private const double DistanceCoef_Unique = 0;
        #endregion


        /// <summary>
        /// Indexed by ring: 0 is the skill ring and 1 to 3 are the perk tiers, while the trailing
        /// 0.35 only serves as the inner edge of the third shaded band.
        /// </summary>
        private static readonly double[] DistanceCoef = { DistanceCoef_Skill, DistanceCoef_Perk1, DistanceCoef_Perk2, DistanceCoef_Perk3, 0.35 };

        /// <summary>
        /// Angular order of branches around the ring, starting at the top and going clockwise;
        /// Update sorts branches by their index in this list.
        /// </summary>
        private static readonly string[] DefaultOrder =
        {
            "HERO_SKILL_LIGHT_MAGIC",
            "HERO_SKILL_SHATTER_LIGHT_MAGIC",
            "HERO_SKILL_DARK_MAGIC",
            "HERO_SKILL_SHATTER_DARK_MAGIC",
            "HERO_SKILL_DESTRUCTIVE_MAGIC",
            "HERO_SKILL_SHATTER_DESTRUCTIVE_MAGIC",
            "HERO_SKILL_SUMMONING_MAGIC",
            "HERO_SKILL_SHATTER_SUMMONING_MAGIC",
            "HERO_SKILL_SORCERY",
            "HERO_SKILL_VOICE",
            "HERO_SKILL_OFFENCE",
            "HERO_SKILL_DEFENCE",
            "HERO_SKILL_LUCK",
            "HERO_SKILL_LEADERSHIP",
            "HERO_SKILL_LOGISTICS",
            "HERO_SKILL_LEARNING",
            "HERO_SKILL_BARBARIAN_LEARNING",
            "HERO_SKILL_WAR_MACHINES"
        };
        /// <summary>
        /// Base colour per skill text ID, with paired schools sharing one colour; GetSkillColor
        /// darkens it per step.
        /// </summary>
        private static readonly Dictionary<string, Color> SkillColors = new Dictionary<string, Color>()
        {
            { "HERO_SKILL_LIGHT_MAGIC", Color.FromRgb(255, 228, 120) },
            { "HERO_SKILL_SHATTER_LIGHT_MAGIC", Color.FromRgb(255, 228, 120) },
            { "HERO_SKILL_DARK_MAGIC", Color.FromRgb(255, 153, 255) },
            { "HERO_SKILL_SHATTER_DARK_MAGIC", Color.FromRgb(255, 153, 255) },
            { "HERO_SKILL_DESTRUCTIVE_MAGIC", Color.FromRgb(255, 204, 178) },
            { "HERO_SKILL_SHATTER_DESTRUCTIVE_MAGIC", Color.FromRgb(255, 204, 178) },
            { "HERO_SKILL_SUMMONING_MAGIC", Color.FromRgb(182, 255, 111) },
            { "HERO_SKILL_SHATTER_SUMMONING_MAGIC", Color.FromRgb(182, 255, 111) },
            { "HERO_SKILL_SORCERY", Color.FromRgb(143, 180, 255) },
            { "HERO_SKILL_VOICE", Color.FromRgb(143, 180, 255) },
            { "HERO_SKILL_OFFENCE", Color.FromRgb(255, 117, 117) },
            { "HERO_SKILL_DEFENCE", Color.FromRgb(204, 204, 255) },
            { "HERO_SKILL_LUCK", Color.FromRgb(255, 255, 133) },
            { "HERO_SKILL_LEADERSHIP", Color.FromRgb(171, 217, 78) },
            { "HERO_SKILL_LOGISTICS", Color.FromRgb(222, 176, 84) },
            { "HERO_SKILL_LEARNING", Color.FromRgb(178, 178, 178) },
            { "HERO_SKILL_BARBARIAN_LEARNING", Color.FromRgb(178, 178, 178) },
            { "HERO_SKILL_WAR_MACHINES", Color.FromRgb(255, 148, 112) },
        };
        /// <summary>
        /// Fallback for skill IDs missing from SkillColors.
        /// </summary>
        private static readonly Color SkillColor_Default = Color.FromRgb(128, 128, 128);

        /// <summary>
        /// Changing this rebuilds every drawn element.
        /// </summary>
        public static readonly DependencyProperty ClassSkillTreeProperty =
        DependencyProperty.Register("ClassSkillTree", typeof(HeroClassSkillTree), typeof(PerkRingControl), new UIPropertyMetadata(null, DependencyPropertyChanged));

        /// <summary>
        /// Two-way by default; assigning a new value only refreshes icon states and raises
        /// BuildChanged.
        /// </summary>
        public static readonly DependencyProperty SkillTreeBuildProperty =
            DependencyProperty.Register("SkillTreeBuild", typeof(SkillTreeBuild), typeof(PerkRingControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, DependencyPropertyChanged));
        /// <summary>
        /// Set by hovering, and two-way so that a bound view model sees the icon under the mouse.
        /// </summary>
        public static readonly DependencyProperty SelectedSkillProperty =
            DependencyProperty.Register("SelectedSkill", typeof(SkillVM), typeof(PerkRingControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, DependencyPropertyChanged));


        /// <summary>
        /// Every SkillVM created for the current tree, whether on the canvas or in the racial
        /// panel; Update clears it and each drawn icon adds one.
        /// </summary>
        private HashSet<SkillVM> SkillVMs = new HashSet<SkillVM>();
        public PerkRingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resets the bound build if there is one, then refreshes all icons and notifies listeners
        /// even when no build is bound.
        /// </summary>
        public void Reset()
        {
            SkillTreeBuild?.Reset();
            UpdateStates();
            BuildChanged?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Raised after any change that may alter the build: the tree or build being replaced, a
        /// reset, or a click.
        /// </summary>
        public event EventHandler BuildChanged;

        public HeroClassSkillTree ClassSkillTree
        {
            get { return (HeroClassSkillTree)GetValue(ClassSkillTreeProperty); }
            set { SetValue(ClassSkillTreeProperty, value); }
        }
        public SkillTreeBuild SkillTreeBuild
        {
            get { return (SkillTreeBuild)GetValue(SkillTreeBuildProperty); }
            set { SetValue(SkillTreeBuildProperty, value); }
        }
        public SkillVM SelectedSkill
        {
            get { return (SkillVM)GetValue(SelectedSkillProperty); }
            set { SetValue(SelectedSkillProperty, value); }
        }

        /// <summary>
        /// Shared change callback for the three properties, dispatching on the property name.
        /// </summary>
        private static void DependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = (PerkRingControl)d;
            switch (e.Property.Name)
            {
                case nameof(ClassSkillTree):
                    p.Update();
                    p.BuildChanged?.Invoke(p, EventArgs.Empty);
                    break;
                case nameof(SkillTreeBuild):
                    p.UpdateStates();
                    p.BuildChanged?.Invoke(p, EventArgs.Empty);
                    break;
                case nameof(SelectedSkill):
                    p.HighlightRequirements(p.SelectedSkill);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Darkens a skill's base colour by a factor of 0.8 per step and fixes alpha at 180. For
        /// example, offence (255,117,117) at step 3 is scaled by 0.512 to (130,59,59), because the
        /// byte casts truncate.
        /// </summary>
        private static Color GetSkillColor(Skill skill, int step)
        {
            if (!SkillColors.TryGetValue(skill.TextID, out var color))
            {
                color = SkillColor_Default;
            }
            color.A = 180;
            var coef = Math.Pow(0.8, step);
            color.R = (byte)(color.R * coef);
            color.G = (byte)(color.G * coef);
            color.B = (byte)(color.B * coef);
            return color;
        }

        /// <summary>
        /// Elements and view models are cleared first so that a new tree does not stack on the old
        /// one; a null tree leaves the control empty.
        /// </summary>
        private void Update()
        {
            PerkRingCanvas.Children.Clear();
            RacialSkillPanel.Children.Clear();
            SkillVMs.Clear();
            if (ClassSkillTree == null)
                return;
            // The racial branch is left out here because it is drawn separately, in the centre and
            // in the side panel.
            var skillBranches = ClassSkillTree.SkillBranches.Select(x => x.Value).Where(x => x != ClassSkillTree.RacialSkillBranch).OrderBy(x => DefaultOrder.IndexOf(x.BasicSkill.TextID)).ToList();
            DrawBranches(skillBranches);
            DrawRacialSkill();
            DrawRacialPerks();

        }

        /// <summary>
        /// Branch i of n covers the fraction i/n to (i+1)/n of the turn, and every element of the
        /// branch is placed inside that slice.
        /// </summary>
        private void DrawBranches(List<SkillBranch> skillBranches)
        {
            for (int branchId = 0; branchId < skillBranches.Count; branchId++)
            {
                var skillBranch = skillBranches[branchId];
                var p1 = (double)branchId / skillBranches.Count;
                var p2 = (double)(branchId + 1) / skillBranches.Count;
                // Each of the three shaded bands spans from the midpoint of one pair of rings to
                // the midpoint of the next pair. Band 0 runs from radius 0.875 to 0.725 around
                // perk tier 1, and band 2 from 0.575 to 0.425 around tier 3. Outer bands use step
                // 3 - band, so they are darkest.
                for (int band = 0; band < 3; band++)
                {
                    DrawSector(new Polar((DistanceCoef[band] + DistanceCoef[band + 1]) * 0.5, p1), new Polar((DistanceCoef[band + 1] + DistanceCoef[band + 2]) * 0.5, p2), new SolidColorBrush(GetSkillColor(skillBranch.BasicSkill, 3 - band)));
                }
                {
                    // The number of mastery icons is capped by both the extra-expert level and the
                    // number of textures the basic skill has.
                    var maxLocalMastery = Math.Min((int)Mastery.MASTERY_EXTRA_EXPERT, skillBranch.BasicSkill.Texture.Length);
                    for (int localSkillMastery = (int)Mastery.MASTERY_BASIC; localSkillMastery < maxLocalMastery; localSkillMastery++)
                    {
                        // Icon m sits at fraction (m + 0.5)/(max + 1) of the branch's slice, so
                        // the icons are evenly spaced with room left at the slice's end.
                        var p = p1 + (localSkillMastery + 0.5) * (p2 - p1) / (maxLocalMastery + 1);

                        // A 25.2-unit disc, 1.4 times the icon size, sits under each mastery icon;
                        // higher masteries get a smaller darkening step and so a lighter disc.
                        var e = new Ellipse() { Width = 25.2, Height = 25.2, Fill = new SolidColorBrush(GetSkillColor(skillBranch.BasicSkill, (int)Mastery.MASTERY_EXTRA_EXPERT - localSkillMastery)) };
                        Put(e, Transform(new Polar(DistanceCoef_Skill, p)));
                        PutPictureOfSkill(skillBranch.BasicSkill, new Polar(DistanceCoef_Skill, p), (Mastery)localSkillMastery);
                    }
                }



                // A perk's tier is 1 plus the number of its prerequisites in the same branch. Only
                // tiers 1 to 3 are drawn, at the DistanceCoef radii 0.80, 0.65 and 0.5.
                foreach (var perkTier in skillBranch.Perks.GroupBy(x =>
                {
                    return 1 + ClassSkillTree.GetAllPerkPrerequisites(x.Skill).Count(y =>
                    y.BasicSkill == x.Skill.BasicSkill);

                }).Where(x => x.Key >= 1 && x.Key <= 3))
                {
                    var list = perkTier.ToList();
                    if (list.Count == 0)
                        continue;
                    // Perks of one tier share the slice evenly, each centred in its share; with
                    // three perks in a slice of width 0.1 they land 0.0167, 0.05 and 0.0833 past
                    // its start.
                    var localDelta = (p2 - p1) / list.Count;
                    for (int i = 0; i < list.Count; i++)
                    {
                        var perk = list[i];
                        var localP = p1 + localDelta * 0.5 + localDelta * i;
                        PutPictureOfSkill(perk.Skill, new Polar(DistanceCoef[perkTier.Key], localP));
                    }
                }
            }
        }
        /// <summary>
        /// Non-unique racial perks are spread evenly around radius 0.2, starting at the top; only
        /// the first unique perk, if there is one, goes to the centre.
        /// </summary>
        private void DrawRacialPerks()
        {
            var skillBranch = ClassSkillTree?.RacialSkillBranch;
            if (skillBranch != null)
            {
                var perks = skillBranch.Perks.Where(x => x.Skill.SkillType != SkillType.SKILLTYPE_UINQUE_PERK).ToList();
                for (int i = 0; i < perks.Count; i++)
                {
                    PutPictureOfSkill(perks[i].Skill, new Polar(DistanceCoef_PerkRacial, (double)i / perks.Count));
                }
                var perk = skillBranch.Perks.FirstOrDefault(x => x.Skill.SkillType == SkillType.SKILLTYPE_UINQUE_PERK);
                if (perk != null)
                {
                    PutPictureOfSkill(perk.Skill, new Polar(DistanceCoef_Unique, 0));
                }
            }
        }
        /// <summary>
        /// One icon for each mastery level, from 1 up to the skill's maximum, goes into the side
        /// panel rather than onto the canvas.
        /// </summary>
        private void DrawRacialSkill()
        {
            var skillBranch = ClassSkillTree?.RacialSkillBranch;
            if (skillBranch != null)
            {
                var skill = skillBranch.BasicSkill;
                for (int i = 0; i < (int)skill.GetMaxMastery(); i++)
                {
                    var image = CreateImage(skill, (Mastery)(i + 1));
                    image.Margin = new Thickness(5);
                    RacialSkillPanel.Children.Add(image);
                }
            }
        }

        /// <summary>
        /// Each icon gets its own SkillVM, registered in SkillVMs so that state updates and
        /// highlighting reach it; the view model also receives this control.
        /// </summary>
        private Image CreateImage(Skill skill, Mastery mastery = Mastery.MASTERY_BASIC)
        {
            var data = new SkillVM(skill, this, mastery);
            SkillVMs.Add(data);
            var image = new Image()
            {
                Height = ImageSize,
                Width = ImageSize,
                DataContext = data,
            };
            return image;
        }


        private void PutPictureOfSkill(Skill skill, Polar p, Mastery mastery = Mastery.MASTERY_BASIC)
        {
            var image = CreateImage(skill, mastery);
            Put(image, Transform(p));
        }
        /// <summary>
        /// Maps a polar position to canvas coordinates, with X as a fraction of a full turn
        /// measured clockwise from the top and R as a fraction of the half canvas. For example, R 1
        /// with X 0 gives (250, 0), and R 1 with X 0.25 gives (500, 250), because screen Y grows
        /// downward.
        /// </summary>
        private static Point Transform(Polar p)
        {
            var a = -p.X + 0.25;
            return new Point(CanvasSize * 0.5 + CanvasSize * 0.5 * p.R * Math.Cos(a * 2 * Math.PI), CanvasSize * 0.5 + CanvasSize * 0.5 * p.R * Math.Sin(-a * 2 * Math.PI));
        }
        /// <summary>
        /// Centres the element on the point, which relies on Width and Height being set explicitly,
        /// as they are for icons and discs.
        /// </summary>
        private void Put(FrameworkElement element, Point p)
        {
            Canvas.SetLeft(element, p.X - element.Width * 0.5);
            Canvas.SetTop(element, p.Y - element.Height * 0.5);
            PerkRingCanvas.Children.Add(element);
        }
        /// <summary>
        /// Fills the ring sector between radii p1.R and p2.R and between angles p1.X and p2.X. The
        /// path draws a radial line, then an arc along p2's radius clockwise, then a radial line
        /// back, then an arc along p1's radius counter-clockwise.
        /// </summary>
        private void DrawSector(Polar p1, Polar p2, Brush brush)
        {
            var R1 = p1.R * CanvasSize * 0.5;
            var R2 = p2.R * CanvasSize * 0.5;
            var points = new Point[]
            {
                Transform(p1), Transform(new Polar(p2.R, p1.X)),
                Transform(p2), Transform(new Polar(p1.R, p2.X))
            };
            var path = new Path()
            {
                Data = Geometry.Parse($@"
                    M{points[0].X};{points[0].Y} 
                    L{points[1].X};{points[1].Y} A{R2};{R2} 0 0 1 {points[2].X};{points[2].Y}
                    L{points[3].X};{points[3].Y} A{R1};{R1} 0 0 0 {points[0].X};{points[0].Y}
                    z".Replace(",", ".").Replace(";", ",")),
                Fill = brush,
            };
            // The geometry is already in canvas coordinates, so the path is anchored at the
            // origin.
            Canvas.SetTop(path, 0);
            Canvas.SetLeft(path, 0);
            PerkRingCanvas.Children.Add(path);
        }
        /// <summary>
        /// Each view model recomputes its state from the build; with no build, the reset flag is
        /// passed as false.
        /// </summary>
        private void UpdateStates()
        {
            foreach (var skillVM in SkillVMs)
            {
                skillVM.Update(SkillTreeBuild?.IsReset ?? false);
            }
        }


        /// <summary>
        /// With no selection or no tree, states are simply recomputed. Otherwise only the matching
        /// icons are overwritten, and the rest keep the state from the last UpdateStates.
        /// </summary>
        private void HighlightRequirements(SkillVM svm)
        {
            if (svm == null || ClassSkillTree == null)
            {
                UpdateStates();
                return;
            }
            var skill = svm.Skill;
            var dependants = ClassSkillTree.GetAllDependants(skill).ToHashSet();
            foreach (var skillVM in SkillVMs)
            {
                if (dependants.Contains(skillVM.Skill))
                {
                    skillVM.ImageState = SkillImageState.HighlightDependants;
                }
            }
            // For a basic skill, the lower mastery icons still needed are highlighted. With the
            // build at mastery 1 and the icon for 3 hovered, only the icon for 2 lights up.
            // Comparing with a null mastery yields false, so without a build none lights up.
            if (skill.SkillType == SkillType.SKILLTYPE_SKILL)
            {
                svm.ImageState = SkillImageState.Learned;
                foreach (var skillVM in SkillVMs)
                {
                    if (skillVM.Skill == skill && skillVM.Mastery < svm.Mastery && skillVM.Mastery > SkillTreeBuild?.GetSkillMastery(skill))
                    {
                        skillVM.ImageState = SkillImageState.HighlightPrerequisites;
                    }
                }
            }
            else
            {
                // For a perk, the highlighted set is the perk itself, its prerequisites, and
                // mastery icons above the mastery already held whose level does not exceed the
                // value LearnedPerksPerBranchAfterAdding gives for their skill.
                var prerequisites = ClassSkillTree.GetAllPerkPrerequisites(skill).ToHashSet();
                prerequisites.Add(skill);
                var learnedPerksPerBranch = SkillTreeBuild?.LearnedPerksPerBranchAfterAdding(prerequisites);
                foreach (var skillVM in SkillVMs)
                {
                    if (skillVM == svm)
                        skillVM.ImageState = SkillImageState.Learned;
                    else if (prerequisites.Contains(skillVM.Skill))
                        skillVM.ImageState = SkillImageState.HighlightPrerequisites;
                    else if (learnedPerksPerBranch != null && learnedPerksPerBranch.TryGetValue(skillVM.Skill, out var n) && (int)skillVM.Mastery <= n
                        && skillVM.Mastery > SkillTreeBuild?.GetSkillMastery(skillVM.Skill))
                        skillVM.ImageState = SkillImageState.HighlightPrerequisites;
                }
            }
        }

        /// <summary>
        /// Clicking a basic-skill level at or below the current mastery drops the mastery to one
        /// below that level, while clicking a higher level raises it to that level. For example, at
        /// mastery 3, clicking 2 gives 1, clicking 3 gives 2 and clicking 4 gives 4. Clicking a
        /// perk toggles whether it is learned.
        /// </summary>
        private void SkillClicked(SkillVM data)
        {
            var build = SkillTreeBuild;
            if (build == null)
                return;
            if (data.Skill.SkillType == SkillType.SKILLTYPE_SKILL)
            {
                if (build.GetSkillMastery(data.Skill) >= data.Mastery)
                {
                    build.ChangeSkillMastery(data.Skill, data.Mastery - 1);
                }
                else
                {
                    build.ChangeSkillMastery(data.Skill, data.Mastery);
                }
            }
            else
            {
                if (build.IsSkillLearned(data.Skill))
                {
                    build.UnlearnSkill(data.Skill);
                }
                else
                {
                    build.LearnSkill(data.Skill);
                }
            }
            UpdateStates();
            BuildChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SkillClicked((SkillVM)(((Image)sender).DataContext));
        }


        /// <summary>
        /// Setting SelectedSkill triggers highlighting through the property callback; leaving an
        /// icon clears it, which restores normal states.
        /// </summary>
        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            SelectedSkill = (sender as Image)?.DataContext as SkillVM;
        }

        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            SelectedSkill = null;
        }



        /// <summary>
        /// Polar position read by Transform: R is a fraction of half the canvas and X is a fraction
        /// of a full turn.
        /// </summary>
        private readonly record struct Polar : IEquatable<Polar>
        {
            public Polar(double R, double X)
            {
                this.R = R;
                this.X = X;
            }

            public double R { get; init; }
            public double X { get; init; }

            public void Deconstruct(out double R, out double X)
            {
                R = this.R;
                X = this.X;
            }
        }
    }
}
