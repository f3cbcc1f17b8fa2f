/*
 * A game effect that carries only a list of string tags.
 */
using System.Collections.Generic;

public class GameEffect_Tag : GameEffect
{
    public List<string> Tags;
}
