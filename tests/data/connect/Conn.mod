MODULE Conn
  VAR intnum intwith;
  VAR intnum tick;
  VAR intnum other;

  PROC main()
    CONNECT intwith WITH myTrap;
    CONNECT tick WITH tickTrap;
  ENDPROC

  TRAP myTrap
    reg1 := 1;
  ENDTRAP

  TRAP tickTrap
    reg1 := 2;
  ENDTRAP
ENDMODULE
