MODULE CtlTest
  VAR num regArr{3} := [1,2,3];
  VAR bool flag := FALSE;

  PROC first()
    VAR num firstLocal := 1;
    reg1 := firstLocal;
    GOTO lbl1;
  lbl1:
    reg2 := 1;
  lbl12:
    reg3 := 2;
  ENDPROC

  PROC second()
    VAR num secondLocal := 2;
    reg1 := secondLocal;
  ENDPROC
ENDMODULE
