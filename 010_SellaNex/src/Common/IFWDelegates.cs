using System;

namespace SellaNex.Common
{
    /// <summary>
    /// The different IFW deleage  
    /// </summary>
    public class IFWDelegates
    {
        /// <summary>
        ///  A delegate for evaluate the new center of the item thumb
        /// </summary>
        /// <param name="ptCandidateCenter">current point</param>
        /// <param name="ptCurrentCenter">old point</param>
        /// <returns>new point</returns>
        public delegate Tuple<double, double> CoerceCenterDelegate(Tuple<double, double> ptCandidateCenter, Tuple<double, double> ptCurrentCenter);
    }
}
