namespace Bowser
{
    using System;
    using TooltipAttribute = UnityEngine.TooltipAttribute;

    /// <summary>
    /// Bowser Configuration holds layer and collision information as well as the deep link destination
    /// </summary>
    [Serializable]
    public class BowserConfiguration
    {
        /// <summary>
        /// Key used to route the deep link to the correct game. Only used if the Bowser URL Scheme on Host Bridge Initialization is implemented
        /// See Docs/CoreBowser/CoreBowser.html under the Bowser URL Scheme tab for more details
        /// </summary>
        [Tooltip("Bowser deep link destination string key")]
        public string bowserDeepLinkDestination;
        
        /// <summary>
        /// Layers that have a name and are specialized for this instance or Bowser
        /// </summary>
        [UnityEngine.HeaderAttribute ("Bowser custom layers")]
        public string[] layerNames = new string[MaxLayersCount];
        
        /// <summary>
        /// Whether or not to use a custom layer collision matrix. Created by authors, is not the default Unity matrix
        /// </summary>
        public bool useCustomCollisionMatrix = false;
        
        /// <summary>
        /// The custom matrix is saved in one long list
        /// </summary>
        public bool[] layerCollisionMatrixData = new bool[MaxLayersCount*MaxLayersCount];
        
        /// <summary>
        /// Caches the sate of matrix for the Host (e.g. the previous Unity scene) as the combination of up to two sets of custom layers could be used in a single Bowser session.
        /// </summary>
        public bool[] hostGameLayerCollisionMatrixCacheData= new bool[MaxLayersCount*MaxLayersCount];

        /// <summary>
        /// The max number of custom layers allowed for Bowser
        /// </summary>
        public const int MaxLayersCount = 32;
        
        /// <summary>
        /// Retrieves layer collision information from the layer collision matrix
        /// </summary>
        /// <param name="i">Layer 1 used to evaluate the collision between the two layers</param>
        /// <param name="j">Layer 2 used to evaluate the collision between the two layers</param>
        /// <returns>Whether or not the two layers should collide</returns>
        public bool GetLayerCollisionMatrix(int i, int j)
        {
            // Data saved before the array reached full size is replaced by an all-false matrix on
            // first read, losing its old entries.
            if (layerCollisionMatrixData.Length < MaxLayersCount*MaxLayersCount)
            {
                layerCollisionMatrixData = new bool[MaxLayersCount*MaxLayersCount];
            }
            // Row-major, 32 entries a row. Example: layers 3 and 5 read index 3*32+5 = 101.
            return layerCollisionMatrixData [i*MaxLayersCount+j];
        }

        /// <summary>
        /// Sets layer collision information to the layer collision matrix
        /// </summary>
        /// <param name="i">Layer 1 used to evaluate the collision between the two layers</param>
        /// <param name="j">Layer 2 used to evaluate the collision between the two layers</param>
        /// <param name="value">Sets whether or not the layers should collide (to match Unity, set this to true)</param>
        public void SetLayerCollisionMatrix(int i, int j, bool value)
        {
            // Both halves are written so the matrix stays symmetric: layers 3 and 5 set indices
            // 101 and 163.
            layerCollisionMatrixData [i*MaxLayersCount+j] = value;
            layerCollisionMatrixData [j*MaxLayersCount+i] = value;
        }

        /// <summary>
        /// Retrieves layer collision information from the cached layer collision matrix.
        /// This is for the two layers from host project (Previous scene in Unity)
        /// </summary>
        /// <param name="i">Layer 1 used to evaluate the collision between the two layers</param>
        /// <param name="j">Layer 2 used to evaluate the collision between the two layers</param>
        /// <returns>Whether or not the two layers should collide in the host</returns>
        private bool GetLayerCollisionMatrixHost(int i, int j)
        {
            return hostGameLayerCollisionMatrixCacheData [i*MaxLayersCount+j];
        }

        /// <summary>
        /// Sets layer collision information to the cached layer collision matrix.
        /// Used when caching host information
        /// </summary>
        /// <param name="i">Layer 1 used to evaluate the collision between the two layers</param>
        /// <param name="j">Layer 2 used to evaluate the collision between the two layers</param>
        /// <param name="value">Sets whether or not the layers should collide (to match Unity, set this to true)</param>
        private void SetLayerCollisionMatrixHost(int i, int j, bool value)
        {
            hostGameLayerCollisionMatrixCacheData [i*MaxLayersCount+j] = value;
            hostGameLayerCollisionMatrixCacheData [j*MaxLayersCount+i] = value;
        }

        /// <summary>
        /// Sets collision physics for layers regarding this instance of Bowser collisions
        /// </summary>
        /// <param name="loadCustomMatrix">True to cache the host matrix and apply the custom one, false to restore the host matrix</param>
        public void SetCurrentCollisionPhysics(bool loadCustomMatrix)
        {
            // j starts at i because Unity's layer ignore is symmetric, so the upper triangle and
            // diagonal cover every pair.
            for (var i = 0; i < MaxLayersCount; i++)
            {
                for (var j = i; j < MaxLayersCount; j++)
                {
                    if (loadCustomMatrix)
                    {
                        // The host value is read before the custom one overwrites it; in the other
                        // order the cache would hold the custom matrix.
                        SetLayerCollisionMatrixHost(i, j, UnityEngine.Physics.GetIgnoreLayerCollision(i, j));
                        // The custom matrix stores "collide" while Unity stores "ignore", hence
                        // the negation. The host cache keeps Unity's "ignore" flags as read.
                        UnityEngine.Physics.IgnoreLayerCollision(i, j, !GetLayerCollisionMatrix(i, j));
                    }
                    else
                    {
                        // Restores whatever the cache holds. The cache starts all false, so
                        // restoring without an earlier load makes every pair collide.
                        UnityEngine.Physics.IgnoreLayerCollision(i, j, GetLayerCollisionMatrixHost(i, j));
                    }
                }
            }
        }
    }
}
