using UnityEngine;

namespace ZenneDor.SceneOptimizer
{
    /// <summary>
    ///   This class recommends a least-squares fit of an oriented box to the input set of points
    ///   in R^3 by using the Gaussian weighting function approach.See
    ///   
    ///   Eberly, Dave.“Fitting Points with an Oriented Rectangle.”
    ///   July 4, 2018
    ///   https://www.geometrictools.com/Documentation/FittingPointsWithRectangle.pdf
    ///   
    /// 
    ///   The caller no longer needs to provide an initial guess for the oriented bounding
    ///   box since there is no iteration.This class determines the "best fit" orthogonal
    ///   eigenvectors to the symmetric matrix E.
    /// </summary>
    public class GaussPointsFit3
    {
        #region Members
        public Box3d Box;
        public bool ResultValid;
        #endregion

        #region Constructor
        public GaussPointsFit3(UnityEngine.Vector3[] points)
        {
            // Allocate storage for the result.
            Box = new Box3d(Vector3.zero, Vector3.one);

            // Average the values to obtain a reference point
            // for the least-squares fit.
            int numPoints = 0;
            foreach (Vector3 p in points)
            {
                Box.Center += p;
                ++numPoints;
            }
            float invNumPoints = 1.0f / numPoints;
            Box.Center *= invNumPoints;

            float ixx = 0f, ixy = 0f, ixz = 0f;
            float iyy = 0f, iyz = 0f, izz = 0f;
            foreach (Vector3 point in points)
            {
                Vector3 diff = point - Box.Center;
                ixx += diff[0] * diff[0];
                ixy += diff[0] * diff[1];
                ixz += diff[0] * diff[2];
                iyy += diff[1] * diff[1];
                iyz += diff[1] * diff[2];
                izz += diff[2] * diff[2];
            }

            // Fit the points with a Gaussian distribution.
            ComputeOOB(ixx, ixy, ixz, iyy, iyz, izz, invNumPoints);
        }
        #endregion

        #region Methods
        private void ComputeOOB(float mCxx, float mCxy, float mCxz, float mCyy, float mCyz,
            float mCzz, float fInvNPnts)
        {
            mCxx *= fInvNPnts;
            mCxy *= fInvNPnts;
            mCxz *= fInvNPnts;
            mCyy *= fInvNPnts;
            mCyz *= fInvNPnts;
            mCzz *= fInvNPnts;

            float[] aafCovar = { mCxx, mCxy, mCxz,
                mCxy, mCyy, mCyz,
                mCxz, mCyz, mCzz };

            // compute eigenvalues and eigenvectors
            SymmetricEigenSolver kES = new SymmetricEigenSolver(3, 4096);
            int iIters = kES.Solve(aafCovar, SymmetricEigenSolver.SortType.Increasing);

            ResultValid = (iIters > 0) && iIters < int.MaxValue;

            if (ResultValid)
            {
                float[] aMag = kES.GetEigenvalues();
                Box.Extent = new Vector3(aMag[0], aMag[1], aMag[2]);
                float[] aafDir = kES.GetEigenvectors();
                Box.AxisX = new Vector3(aafDir[0], aafDir[1], aafDir[2]);
                Box.AxisY = new Vector3(aafDir[3], aafDir[4], aafDir[5]);
                Box.AxisZ = new Vector3(aafDir[6], aafDir[7], aafDir[8]);
            }
        }
        #endregion
    }
}
