using System.Collections.Generic;

namespace Library_Aligner
{
    /// <summary>Ab online neigbour joining cluster node.</summary>
    public class ClusterNode
    {
        #region Public Fields
        /// <summary>List of branch distances.</summary>
        public List<double> Distances;
        /// <summary>Dictionary of Sequences and count of children within the current element branch (based on index).</summary>
        public Dictionary<string, int> SeqHash;
        /// <summary>List of child nodes.</summary>
        public List<ClusterNode> ChildNodes;
        /// <summary>Gets or sets a value indicating whether the current node is a leaf.</summary>
        public bool Leaf;
        #endregion Public Fields

        #region Private Methods
        /// <summary>Initialises the cluster node class.</summary>
        private void Init()
        {
            Distances = new List<double>();
            SeqHash = new Dictionary<string, int>();
            ChildNodes = [];
        }
        #endregion Private Methods

        #region Public Constructors
        /// <summary>Initializes a new instance of the <see cref="ClusterNode" /> class.</summary>
        public ClusterNode() => Init();

        /// <summary>Initializes a new instance of the <see cref="ClusterNode" /> class.</summary>
        /// <param name="DMRP">The distance matrix result holding the sequences.</param>
        /// <param name="Index">The index of the sequence to use.</param>
        public ClusterNode(DistanceMatrix_ResultsSet DMRP, int Index)
        {
            Init();
            Leaf = true;
            if (SeqHash.ContainsKey(DMRP.SeqList[Index]) == false)
                SeqHash.Add(DMRP.SeqList[Index], 0);
        }
        #endregion Public Constructors

        #region Public Methods
        /// <summary>Adds a child node.</summary>
        /// <param name="Child">The new child node.</param>
        /// <returns> The most recently added cluster node. </returns>
        public ClusterNode AddChild(ClusterNode Child)
        {
            Leaf = false;
            ChildNodes.Add(Child);
            AddChildSequences(Child);
            // This is always the child just added.
            return ChildNodes[^1];
        }

        /// <summary>Adds a child node.</summary>
        /// <param name="NewSequence">The new child sequence name.</param>
        /// <returns> The most recently added cluster node. </returns>
        public ClusterNode AddChild(string NewSequence, double NewDistance1, double NewDistance2)
        {
            ClusterNode NewNode = new();
            // The name starts at depth 0, the same as a leaf built from a distance result.
            NewNode.SeqHash.Add(NewSequence, 0);
            AddChild(NewNode);
            // The distances go on this node, not the child, after its sequences are merged.
            Distances.Add(NewDistance1);
            Distances.Add(NewDistance2);
            return NewNode;
        }

        /// <summary>Adds a child nodes sequences to the current node.</summary>
        /// <param name="Child">The new child cluster node.</param>
        private void AddChildSequences(ClusterNode Child)
        {
            // Each sequence is copied one level deeper, so a leaf's 0 becomes 1 here and 2 in the
            // grandparent. Add throws if this node already holds the name, so a sequence may sit
            // under only one child.
            foreach (var SeqItem in Child.SeqHash)
                SeqHash.Add(SeqItem.Key, SeqItem.Value + 1);
        }

        /// <summary>Checks if the sequence is contained in the current ndoe.</summary>
        /// <returns> True if the sequence is found. False if not. </returns>
        public bool ContainsAnySequences(DistanceMatrix_ResultsSet DMRP)
        {
            // An empty SeqList returns false.
            foreach (string Seq in DMRP.SeqList)
                if (SeqHash.ContainsKey(Seq) == true) return true;
            return false;
        }

        /// <summary>Checks if the sequence is contained in the current ndoe.</summary>
        /// <returns> True if the sequence is found. False if not. </returns>
        public bool ContainsAllSequences(DistanceMatrix_ResultsSet DMRP)
        {
            // An empty SeqList returns true.
            foreach (string Seq in DMRP.SeqList)
                if (SeqHash.ContainsKey(Seq) == false)
                    return false;
            return true;
        }

        /// <summary>Gets the sequence not contained in the SeqHash.</summary>
        /// <param name="DMRP">The DMRP.</param>
        /// <returns> String value of the sequence not contained in the current cluster. </returns>
        public string SeqNotInCommon(DistanceMatrix_ResultsSet DMRP)
        {
            // Returns the first missing name in SeqList order.
            foreach (string Seq in DMRP.SeqList)
                if (SeqHash.ContainsKey(Seq) == false)
                    return Seq;
            // Reached when every sequence is already held or SeqList is empty.
            return string.Empty;
        }

        /// <summary>News the branch.</summary>
        /// <param name="DMRP">The DMRP.</param>
        /// <returns> The unpopulated neighbor joining cluster node. </returns>
        public static ClusterNode NewBranch(DistanceMatrix_ResultsSet DMRP)
        {
            ClusterNode CN = new()
            {
                Leaf = false
            };

            // SeqList needs at least two entries. The two sequences enter as leaves at depth 0 and
            // are stored here at depth 1.
            CN.AddChild(new ClusterNode(DMRP, 0));
            CN.AddChild(new ClusterNode(DMRP, 1));
            // A branch stores one distance for its pair of children, while the three-argument
            // AddChild stores two per call.
            CN.Distances.Add(DMRP.Distance);
            return CN;
        }
        #endregion Public Methods
    }
}
