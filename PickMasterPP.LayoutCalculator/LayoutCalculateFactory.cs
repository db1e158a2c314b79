/*
 * Runs the single-block calculator with a wait cursor shown and copies its named layouts into a
 * fresh dictionary that is returned. The two fields are rebuilt on each call.
 */
namespace PickMasterPP.LayoutCalculator
{
    using System.Collections.Generic;
    using ABB.Robotics.Math;
    using PickMasterPP.DataLayer;
    using PickMasterPP.Common;

    public class LayoutCalculateFactory
    {
        Dictionary<string, ItemAreaCollection> dict;
        Dictionary<string, ItemAreaCollection> tempdict;
        public Dictionary<string, ItemAreaCollection> GetAllLayout(ItemArea Shape, Vector2 ContainerSize,
                                            Vector2 ContainerMargin, Vector2 ItemMargin)
        {
            Helper.SetWaitCursor();
            dict = new Dictionary<string, ItemAreaCollection>();
            tempdict = new Dictionary<string, ItemAreaCollection>();
            CalculateUniBlock UniBlock = new CalculateUniBlock();
            tempdict = UniBlock.Calculate(Shape, ContainerSize, ContainerMargin, ItemMargin);
            MergeDict();
            Helper.SetDefaultCursor();
            return dict;
        }
    

        /// <summary>
        /// Must run after tempdict is filled. Dictionary.Add throws ArgumentException if a key is
        /// already in dict.
        /// </summary>
        private void MergeDict()
        {
            foreach (string key in tempdict.Keys)
            {
                dict.Add(key, tempdict[key]);
            }
        }
    }
}
