/*
 * A plain tree node that holds one entry's type, token, source text and a validity flag, linked to
 * one parent and any number of children; it has no behaviour of its own.
 */
using Int_t = System.Int32;
using Integer_t = System.Int64;
using Real_t = System.Double;
using UInt_t = System.UInt32;
using BOOL_t = System.Boolean;
using STRING_t = System.String;
using FLOAT_t = System.Single;
using System;
using System.Security.Principal;
using System.Collections.Generic;
using System.Data.Common;
using System.Collections.Concurrent;

namespace Legal.Compiler;

public class PragmaNode
{
   public PragmaType Type {  get; set; }
   public Token Token { get; set; }

   public STRING_t Statement {  get; set; } = "";

   public BOOL_t Valid {  get; set; }

   public PragmaNode Parent {  get; set; }

   /// <summary>
   /// Starts as an empty list, never null; adding a child here does not set that child's Parent.
   /// </summary>
   public List<PragmaNode> Childrens { get; set; } = new List<PragmaNode>();
}
