/*
 * Exception carrying only a description message, for use inside ClipperLib.
 */
using System;

namespace ClipperLib
{
  internal class ClipperException : Exception
  {
    public ClipperException(string description) : base(description) {}
  }
}
