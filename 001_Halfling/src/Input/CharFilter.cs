namespace Halfling.Input {
    /// <summary>
    /// Filters a typed character: returns the character to accept, or '\0' to reject it.
    /// </summary>
    public delegate char CharFilter(char typedChar);
}
