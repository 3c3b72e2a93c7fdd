MODULE CtrlDemo
  CONST robtarget p10 := [[500,0,500],[0,0,1,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]];
  VAR num cnt := 0;
  VAR intnum intno1;

  PROC main()
    CONNECT intno1 WITH trCycle;
    MoveL p10, v1000, z50, tool0;
    Incr cnt;
    myProc;
  ENDPROC

  PROC myProc()
    cnt := 1;
  ENDPROC

  PROC MYother()
    cnt := 2;
  ENDPROC

  PROC runAll()
    myProc;
  ENDPROC

  TRAP trCycle
    cnt := 0;
  ENDTRAP
ENDMODULE
