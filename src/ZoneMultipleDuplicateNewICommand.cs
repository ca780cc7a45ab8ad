/*
 * Records one Ctrl+D over several selected zones and groups: one ZoneDuplicateNewICommand per source,
 * undone in reverse order.
 */
using System.Collections.Generic;

public class ZoneMultipleDuplicateNewICommand : NewICommand
{
    List<ZoneDuplicateNewICommand> commands = new List<ZoneDuplicateNewICommand>();

    /// <summary>
    /// The array is read only here and not kept, so later changes to it do not reach the command;
    /// an empty array gives a command whose three methods do nothing, and a null array throws at
    /// the foreach.
    /// </summary>
    public ZoneMultipleDuplicateNewICommand(IDuplicatable[] sources)
    {
        foreach (IDuplicatable source in sources)
        {
            commands.Add(new ZoneDuplicateNewICommand(source));
        }
    }

    public void Execute()
    {
        foreach (ZoneDuplicateNewICommand command in commands)
        {
            command.Execute();
        }
    }

    public void Undo()
    {
        for (int i = commands.Count - 1; i >= 0; i--)
        {
            commands[i].Undo();
        }
    }

    public void Redo()
    {
        // Redo walks forward like Execute, mirroring Undo's backward walk, so the duplicates are
        // redone in the order they were first made.
        foreach (ZoneDuplicateNewICommand command in commands)
        {
            command.Redo();
        }
    }
}
