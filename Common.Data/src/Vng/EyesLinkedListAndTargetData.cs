/*
 * Gives index access over a linked list of frames, and defines the target point that frames carry.
 * Index operations walk nodes from the head, with shortcuts for the first, last and second-to-last
 * positions. TargetData extends EyePoint with a focus flag and an optional parameter.
 */
using Seldavex.MvvmTools.Helpers.Implementations;
using System.Collections.Generic;
using System;

namespace Common.Data.Vng {
  public class EyesLinkedListOLD : LinkedList<EyesData>, IList<EyesData> {

    /// <summary>
    /// An index with no node, such as Count or any index on an empty list, is ignored, so Insert
    /// cannot append.
    /// </summary>
    public void Insert(int index, EyesData item) {
      var node = FindNode(index);
      if (node != null) {
        AddBefore(node, item);
      }
    }

    public void RemoveAt(int index) {
      var node = FindNode(index);
      if (node != null) {
        Remove(node);
      }
    }

    public EyesData this[int index] {
      // An out-of-range index reads as null, and writes to it are dropped.
      get { return FindNode(index)?.Value; }
      set {
        var node = FindNode(index);
        if (node != null) {
          node.Value = value;
        }
      }
    }

    /// <summary>
    /// EyesData defines no Equals override here, so this matches by reference and returns the first
    /// position, or -1.
    /// </summary>
    public int IndexOf(EyesData item) {
      int index = 0;
      foreach (var e in this) {
        if (Equals(e, item))
          return index;
        index++;
      }

      return -1;
    }

    private LinkedListNode<EyesData> FindNode(int index) {
      if (Count == 0)
        return null;

      if (index == 0)
        return First;

      if (index == Count - 1)
        return Last;

      // With Count 5, index 3 returns Last.Previous at once, while index 2 walks from First.
      if (index == Count - 2)
        return Last.Previous;

      LinkedListNode<EyesData> node = First;
      int curIndex = 0;
      while (node != null) {
        if (curIndex == index) {
          return node;
        }
        curIndex++;
        node = node.Next;
      }

      return null;
    } 

  }


  public class TargetData:EyePoint, ICloneable {

    public TargetData() { }
    public TargetData(TargetData t):base(t) {
    }
    public TargetData(EyePoint a) : base(a) {
    }
    public TargetData(float x, float y):base(x, y) {
    }

    public bool Focus { get; set; }
    public Nullable<float> Parameter { get; set; }


    /// <summary>
    /// Copies X, Y, Focus and Parameter into a new TargetData.
    /// </summary>
    public object Clone() => new TargetData(X, Y) {
      Focus = Focus,
      Parameter = Parameter
    };

  }
}
