/*
 * Draws a hero class's skill tree as concentric rings of 16-pixel icons on a 500-unit canvas.
 * Update gives every non-racial branch an equal slice of the circle. It puts the basic skill's
 * mastery icons on the outer ring and the branch's perks on inner rings by depth. Racial perks go
 * on a small inner circle, with one unique perk at the centre. Each icon's place is a radius
 * coefficient plus a fraction of a full turn, which Transform maps to canvas coordinates and
 * PutImage centres.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PerkRingCore;

using Image = System.Windows.Controls.Image;

namespace PerkRingUI
{
    class PerkRingPresenter
    {
        const double ImageSize = 16;
        public Canvas Canvas { get; }
        public HeroClassSkillTree HeroClassSkillTree { get; }

        public PerkRingPresenter(Canvas canvas, HeroClassSkillTree heroClassSkillTree)
        {
            this.Canvas = canvas;
            this.HeroClassSkillTree = heroClassSkillTree;
        }

        public void Update()
        {
            List<SkillBranch> branches = HeroClassSkillTree.SkillBranches.Select(x => x.Value).Where(x => x != HeroClassSkillTree.RacialSkillBranch).ToList();
            DrawBranches(branches);
            DrawRacialPerks();
        }

        const double DistanceCoef_Skill = 0.95;
        const double DistanceCoef_Perk1 = 0.8;
        const double DistanceCoef_Perk2 = 0.65;
        const double DistanceCoef_Perk3 = 0.5;
        const double DistanceCoef_PerkRacial = 0.2;
        const double DistanceCoef_Unique = 0.0;

        /// <summary>
        /// Indexed by perk depth 1 to 3, with index 0 being the skill ring; DrawBranches drops
        /// groups whose key falls outside 1 to 3 before indexing.
        /// </summary>
        static readonly double[] DistanceCoef = { DistanceCoef_Skill, DistanceCoef_Perk1, DistanceCoef_Perk2, DistanceCoef_Perk3};
        public const double CanvasSize = 500.0;

        void DrawBranches(List<SkillBranch> skillBranches)
        {
            for (int branchNumber = 0; branchNumber < skillBranches.Count; branchNumber++)
            {
                SkillBranch skillBranch = skillBranches[branchNumber];

                // p and q bound this branch's slice as fractions of a turn, e.g. with 4 branches,
                // branch 1 spans 0.25 to 0.5.
                double p = (double)branchNumber / skillBranches.Count;
                double q = (double)(branchNumber + 1) / skillBranches.Count;

                // Mastery icons are limited both by MASTERY_EXTRA_EXPERT and by the textures the
                // skill actually has; the loop below skips texture 0.
                int count = Math.Min((int)Mastery.MASTERY_EXTRA_EXPERT, skillBranch.BasicSkill.Texture.Length);
                
                for (int mastery = 1; mastery < count; mastery++)
                {
                    // With count 4 in slice 0 to 0.25, mastery 1 sits at 1.5 × 0.25 / 5 = 0.075.
                    double pos = p + (mastery + 0.5) * (q - p) / (count + 1);
                    PutPictureOfSkill(skillBranch.BasicSkill, DistanceCoef_Skill, pos, (Mastery)mastery);
                }

                // Depth is 1 plus the number of prerequisites sharing this perk's basic skill, so
                // a perk with none lands on ring 1 (0.8).
                foreach (var group in skillBranch.Perks
                                      .GroupBy(x => 1 + this.HeroClassSkillTree.GetAllPerkPrerequisites(x.Skill).Count(y => y.BasicSkill == x.Skill.BasicSkill))
                                      .Where(x => x.Key >= 1 && x.Key <= 3))
                {
                    List<Perk> perks = group.ToList();
                    if (perks.Count == 0)
                        continue;

                    double step = (q - p) / perks.Count;
                    for (int j = 0; j < perks.Count; ++j)
                    {
                        Perk perk = perks[j];
                        // Centres each perk in its step: three perks in 0 to 0.3 sit at 0.05, 0.15
                        // and 0.25.
                        double pos = p + step * 0.5 + step * j;
                        PutPictureOfSkill(perk.Skill, DistanceCoef[group.Key], pos);
                    }
                }
            }
        }

        void DrawRacialPerks()
        {
            SkillBranch branch = HeroClassSkillTree.RacialSkillBranch;
            if (branch == null)
                return;

            var perks = branch.Perks.Where(x => x.Skill.SkillType != SkillType.SKILLTYPE_UINQUE_PERK).ToList();
            for (int i = 0; i < perks.Count; i++)
                PutPictureOfSkill(perks[i].Skill, DistanceCoef_PerkRacial, (double)i / perks.Count);

            // Only the first unique perk is drawn, at the centre.
            var power = branch.Perks.FirstOrDefault(x => x.Skill.SkillType == SkillType.SKILLTYPE_UINQUE_PERK);
            if (power != null)
                PutPictureOfSkill(power.Skill, DistanceCoef_Unique, 0.0);
        }

        void PutPictureOfSkill(Skill skill, double radius, double pos, Mastery mastery = Mastery.MASTERY_NONE)
        {
            Image image = new Image() { Source = App.CurrentApp.ImageCache.ConvertToBitmapImage(skill.Texture[(int)mastery]), Height = ImageSize, Width = ImageSize };
            PutImage(image, Transform(radius, pos));
        }

        static Point Transform(double radius, double pos)
        {
            // Shifting and negating puts pos 0 at the top and moves clockwise: pos 0.25 maps to
            // the right edge; radius 1 reaches 250, half the canvas.
            pos = -pos;
            pos += 0.25;
            return new Point(CanvasSize * 0.5 + 250.0 * radius * Math.Cos(pos * Math.PI * 2), CanvasSize * 0.5 + 250.0 * radius * Math.Sin(-pos * Math.PI * 2));
        }

        void PutImage(UIElement element, Point p)
        {
            // Offsets by half the icon so the point marks its centre.
            Canvas.SetLeft(element, p.X - ImageSize * 0.5);
            Canvas.SetTop(element, p.Y - ImageSize * 0.5);
            Canvas.Children.Add(element);
        }

    }
}
