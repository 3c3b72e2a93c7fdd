MODULE Audit
  CONST robtarget p1 := [[500,0,500],[0,0,1,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]];

  PROC main()
    MoveL <EXP>, v1000, z50, tool0;
    SetDataVal "reg1", <EXP>;
  ENDPROC
ENDMODULE
