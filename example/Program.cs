// A caller's use of LibRro: one cash receipt and an X-report on the register found through
// VID_0483_PID_5740.
using System;
using System.Text;
using LibRro;

// Makes code-page encodings available before any LibRro call and subscribes to the manager's state
// messages. It then reads the clock, cashiers and departments, sells two of one article paid with
// 50 in cash, and prints a report. Close sits in finally, so it runs even when a call throws.
Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

var rro = new RroCommander();
rro._device.manager.CheckTapeEnds += messages =>
{
    foreach (var message in messages)
        Console.WriteLine($"Стан РРО ({message.Item2}): {message.Item1}");
};
try
{
    Console.WriteLine($"Дата і час РРО: {rro.GetDateTime():dd.MM.yyyy HH:mm}");
    foreach (var cashier in rro.GetOperators())
        Console.WriteLine($"Касир {cashier.Index}: {cashier.Name}");
    Console.WriteLine("Відділи: " + string.Join(", ", rro.GetDepartments()));

    rro.AddArticul(101, "Хліб житній", 1, 3, "", "шт");
    rro.OpenFiscalReceipt(0, 1, 0);
    rro.SellItem(101, 2, 18.50m);
    rro.PrintTotal();
    rro.Total(0, 50m);
    rro.CloseFiscalReceipt();
    Console.WriteLine("Стан документа: " + new RroDetails(rro.GetStatus()).DocumentState.GetLocalized());

    // Argument 1 gives the X-report, which keeps the day's totals; 0 gives a Z-report.
    rro.DoZXReport(1);
    Console.WriteLine("X-звіт надруковано.");
}
finally
{
    rro.Close();
}
