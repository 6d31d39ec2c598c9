/*
 * Models a branching conversation as a graph. A Dialogue owns numbered nodes. Each node owns a
 * document of text and a list of branches, and each branch may link to another node of the same
 * dialogue and has its own document. Documents are made of fragments whose text counts only when
 * all of their conditions hold, and each condition expects a world juncture to have happened or
 * not. Passing fragments are joined with '|' for evaluation, while display formatting turns '|'
 * into newlines and puts each fragment's conditions in front of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
  public sealed class Dialogue
  {
    // just the dialogue-graph for a given context, including the entry-nodes.
    private Dialogue()
    {
    }

    internal readonly World World;
    /// <summary>
    /// List position equals each node's Index, because nodes are only appended, each numbered with
    /// the count at that moment.
    /// </summary>
    private readonly Inv.DistinctList<DialogueNode> NodeList;

    internal Dialogue(World World, string Tag)
    {
      this.World = World;
      this.Tag = Tag;
      this.NodeList = new Inv.DistinctList<DialogueNode>();
      // Root is node 0, being the first node created.
      this.Root = Node();
    }

    public string Tag { get; }
    public DialogueNode Root { get; }
    public IReadOnlyList<DialogueNode> Nodes => NodeList;

    public DialogueNode Node()
    {
      var Result = new DialogueNode(this, NodeList.Count);
      NodeList.Add(Result);
      return Result;
    }
    public override string ToString() => $"{this.Tag}: {this.NodeList.Count} {Inv.Support.StringHelper.Plural("node", this.NodeList.Count)}";

    /// <summary>
    /// Grows the list with new empty nodes until Index exists, so nodes can be fetched by number in
    /// any order; with nodes 0 and 1 present, Node(4) creates nodes 2, 3 and 4 and returns node 4.
    /// </summary>
    internal DialogueNode Node(int Index)
    {
      while (Index >= NodeList.Count)
        NodeList.Add(new DialogueNode(this, NodeList.Count));

      return NodeList[Index];
    }
  }

  public sealed class DialogueNode
  {
    private DialogueNode()
    {
    }
    internal DialogueNode(Dialogue Dialogue, int Index)
    {
      this.Dialogue = Dialogue;
      this.Index = Index;
      this.Document = new DialogueDocument(this);
      this.Sequence = new Sequence();
      this.BranchList = new Inv.DistinctList<DialogueBranch>();
    }

    private readonly Dialogue Dialogue;
    private readonly Inv.DistinctList<DialogueBranch> BranchList;

    public int Index { get; }
    public DialogueDocument Document { get; }
    public Sequence Sequence { get; }
    public IReadOnlyList<DialogueBranch> Branches => BranchList;

    /// <summary>
    /// A null Link makes a branch that leads nowhere; the self-link and same-dialogue rules are
    /// checked only when Inv.Assert is enabled.
    /// </summary>
    public DialogueBranch Branch(string Text, DialogueNode Link)
    {
      if (Inv.Assert.IsEnabled)
      {
        Inv.Assert.Check(Link != this, "Unable to link to the same node.");
        Inv.Assert.Check(Link == null || Link.Dialogue == this.Dialogue, "Unable to link to a node for a different dialogue.");
      }

      var Result = new DialogueBranch(this, Link);
      BranchList.Add(Result);
      // With null text the branch starts with an empty document.
      if (Text != null)
        Result.Document.Fragment(Text);

      return Result;
    }
    /// <summary>
    /// The target node is created and filled by LinkAction before the branch exists, and
    /// DocumentAction then writes into the new branch's document.
    /// </summary>
    public DialogueBranch Branch(Action<DialogueDocument> DocumentAction, Action<DialogueNode> LinkAction)
    {
      var LinkedNode = Dialogue.Node();

      LinkAction(LinkedNode);

      var Result = Branch(LinkedNode);

      DocumentAction(Result.Document);

      return Result;
    }
    public DialogueBranch Branch(string Text, Action<DialogueNode> LinkAction)
    {
      var LinkedNode = Dialogue.Node();

      LinkAction(LinkedNode);

      return Branch(Text, LinkedNode);
    }
    public DialogueBranch Branch(string Text) => Branch(Text, (DialogueNode)null);
    public DialogueBranch Branch(DialogueNode LinkNode) => Branch(null, LinkNode);
    public DialogueBranch Branch() => Branch(null, (DialogueNode)null);

    public override string ToString() => $"({this.Index}) " + this.Document.FormatText();

    internal void RemoveBranch(DialogueBranch Branch)
    {
      if (Inv.Assert.IsEnabled)
      {
        Inv.Assert.CheckNotNull(Branch, nameof(Branch));
        Inv.Assert.Check(Branch.Parent == this, "Branch cannot be removed because it does not belong to this node.");
        Inv.Assert.Check(BranchList.Contains(Branch), "Branch has already been removed from this node.");
      }

      BranchList.Remove(Branch);
    }
    internal void MoveUpBranch(DialogueBranch Branch)
    {
      if (Inv.Assert.IsEnabled)
      {
        Inv.Assert.CheckNotNull(Branch, nameof(Branch));
        Inv.Assert.Check(Branch.Parent == this, "Branch cannot be moved because it does not belong to this node.");
        Inv.Assert.Check(BranchList.Contains(Branch), "Branch has been removed from this node.");
      }

      var CurrentIndex = this.BranchList.IndexOf(Branch);
      // The first branch stays where it is.
      if (CurrentIndex > 0)
        this.BranchList.Move(CurrentIndex, CurrentIndex - 1);
    }
    internal void MoveDownBranch(DialogueBranch Branch)
    {
      if (Inv.Assert.IsEnabled)
      {
        Inv.Assert.CheckNotNull(Branch, nameof(Branch));
        Inv.Assert.Check(Branch.Parent == this, "Branch cannot be moved because it does not belong to this node.");
        Inv.Assert.Check(BranchList.Contains(Branch), "Branch has been removed from this node.");
      }

      var CurrentIndex = this.BranchList.IndexOf(Branch);
      // The last branch stays where it is.
      if (CurrentIndex < this.BranchList.Count - 1)
        this.BranchList.Move(CurrentIndex, CurrentIndex + 1);
    }
  }

  public sealed class DialogueBranch
  {
    private DialogueBranch()
    {
    }
    internal DialogueBranch(DialogueNode Parent, DialogueNode Link)
    {
      this.Parent = Parent;
      this.Link = Link;
      // The branch text is owned by Parent, the node the branch leaves from, not by the node it
      // links to.
      this.Document = new DialogueDocument(Parent);
    }

    internal readonly DialogueNode Parent;

    public DialogueNode Link { get; internal set; }
    public DialogueDocument Document { get; }

    /// <summary>
    /// These go through the parent so that its ownership checks apply.
    /// </summary>
    internal void Remove() => Parent.RemoveBranch(this);
    internal void MoveUp() => Parent.MoveUpBranch(this);
    internal void MoveDown() => Parent.MoveDownBranch(this);
  }

  public sealed class DialogueDocument
  {
    private DialogueDocument()
    {
    }
    internal DialogueDocument(DialogueNode Owner)
    {
      this.Owner = Owner;
      this.FragmentList = new Inv.DistinctList<DialogueFragment>();
    }

    private readonly DialogueNode Owner;
    private readonly Inv.DistinctList<DialogueFragment> FragmentList;

    public IReadOnlyList<DialogueFragment> Fragments => FragmentList;

    /// <summary>
    /// Text must not be null; it may contain '|' to mark line breaks.
    /// </summary>
    public DialogueFragment Fragment(string Text)
    {
      if (Inv.Assert.IsEnabled)
        Inv.Assert.CheckNotNull(Text, nameof(Text));
      
      var Result = new DialogueFragment(this, Text);
      FragmentList.Add(Result);

      return Result;
    }

    public override string ToString() => FormatText();

    internal void RemoveFragments()
    {
      FragmentList.Clear();
    }
    /// <summary>
    /// True if any fragment's conditions hold; an empty document gives false.
    /// </summary>
    internal bool Check()
    {
      return FragmentList.Any(F => F.Check());
    }
    /// <summary>
    /// Lists every fragment regardless of its conditions, each with its condition prefix, one per
    /// line.
    /// </summary>
    internal string FormatText() => Inv.Support.StringHelper.AsSeparatedText(FragmentList.Select(F => F.FormatText()), Environment.NewLine);
    /// <summary>
    /// Keeps only fragments whose conditions hold and joins their raw text with '|', the same mark
    /// FormatText turns into line breaks.
    /// </summary>
    internal string EvaluateMarkdownText() => Inv.Support.StringHelper.AsSeparatedText(FragmentList.Where(F => F.Check()).Select(F => F.MarkdownText), "|");
  }

  public sealed class DialogueFragment
  {
    private DialogueFragment()
    {
    }
    internal DialogueFragment(DialogueDocument Document, string Text)
    {
      this.Document = Document;
      this.MarkdownText = Text;
      this.ConditionalList = new Inv.DistinctList<DialogueConditional>();
    }

    private readonly DialogueDocument Document;
    private readonly Inv.DistinctList<DialogueConditional> ConditionalList;

    public string MarkdownText { get; internal set; }
    public IReadOnlyList<DialogueConditional> Conditionals => ConditionalList;

    /// <summary>
    /// Shows the fragment only while the juncture has not happened; returns this so that calls can
    /// chain.
    /// </summary>
    public DialogueFragment Before(Juncture BeforeJuncture)
    {
      AddConditional(BeforeJuncture, false);
      return this;
    }
    /// <summary>
    /// Shows the fragment only once the juncture has happened.
    /// </summary>
    public DialogueFragment After(Juncture AfterJuncture)
    {
      AddConditional(AfterJuncture, true);
      return this;
    }

    public override string ToString() => FormatText();

    internal void RemoveConditionals()
    {
      ConditionalList.Clear();
    }
    internal void AddConditional(Juncture Juncture, bool Happened)
    {
      ConditionalList.Add(new DialogueConditional(Juncture, Happened));
    }
    internal bool Check()
    {
      // Every condition must hold; a fragment with none always passes.
      return ConditionalList.All(C => C.Check());
    }
    /// <summary>
    /// "Hello|there" after juncture A formats as "[A] Hello", with "there" on the next line.
    /// </summary>
    internal string FormatText() => FormatConditionalText() + MarkdownText.Replace("|", Environment.NewLine);
    internal string FormatConditionalText()
    {
      if (ConditionalList.Count == 0)
        return "";
      else
        return "[" + Inv.Support.StringHelper.AsSeparatedText(ConditionalList.Select(C => C.FormatText()), ", ") + "] ";
    }
  }

  public sealed class DialogueConditional
  {
    private DialogueConditional()
    {
    }
    internal DialogueConditional(Juncture Juncture, bool Happened)
    {
      this.Juncture = Juncture;
      this.Happened = Happened;
    }

    public bool Happened { get; }
    public Juncture Juncture { get; }

    public override string ToString() => FormatText();

    /// <summary>
    /// Passes when the juncture's current state matches the state this condition expects.
    /// </summary>
    internal bool Check() => Juncture.Happened == Happened;
    internal string FormatText() => (Happened ? "" : "!") + Juncture.Tag;
  }
}
